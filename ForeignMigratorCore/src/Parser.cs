/*
 * Tokenizes text read line by line from a BinaryReader into words, quoted strings and comments.
 * readNextWord drives a small state machine over a buffer of lines read so far, asking the
 * overridable predicates which characters open or close quotes and comments and which end a word.
 * nextChar and resetbuffer grow and trim that buffer, and m_position marks where the next word
 * starts. A peek reads ahead without moving m_position, while SaveContext and RestoreContext
 * snapshot buffer, position and stream position so a lookahead can be undone.
 */
namespace ForeignMigratorCore
{
	using System;
	using System.Text;
    using ForeignMigratorCore.Logger;
    using System.IO;

	public class Parser : IDisposable
	{
        #region Fields
        private BinaryReader m_reader = null;
        private string m_buffer = null;
        private int m_position = 0;
        /// <summary>
        /// With the default true, words that are only whitespace, such as a lone space delimiter,
        /// are skipped; likewise the next flag skips tokens that begin a comment.
        /// </summary>
        private bool m_noemptystring = true;
        private bool m_nocommentstrings = true; 
        #endregion Fields

        #region Constructors

        public Parser(BinaryReader reader)
        {
            setReader(reader);
        }

        /// <summary>
        /// Text given directly is stored as UTF-8 bytes, and the reader decodes with Encoder, which
        /// falls back to UTF-8 when null. A file is opened read-only and shared for reading.
        /// </summary>
        public Parser(string Data, bool LoadFromFile, Encoding Encoder)
        {
            if (Encoder == null)
                Encoder = Encoding.UTF8;

            Stream stream;
            if (LoadFromFile)
            {
                stream = new FileStream(Data, FileMode.Open, 
                    FileAccess.Read, FileShare.Read);
            }
            else
            {
                stream = new MemoryStream(Encoding.UTF8.GetBytes(Data));
            }

            setReader(new BinaryReader(stream, Encoder));
        }

        public Parser(string Data) : this(Data, false, null) { }
        public Parser(string Data, bool LoadFromFile) : 
            this(Data, LoadFromFile, null) { }

        #endregion Constructors

        #region Internal methods

        private void setReader(BinaryReader reader)
        {
            if (null == reader)
                throw new ArgumentNullException("reader");

            m_reader = reader;

            // doInit runs once the reader is set; since the constructors call setReader, a
            // subclass override runs before the subclass constructor body.
            doInit();
        }

        protected virtual void doInit()
        {
        }

        #endregion Internal methods
        #region Methods
        public string NextWord()
        {
            return readNextWord(false);
        }

        public string GetNextWord(bool Peek)
        {
            return readNextWord(Peek);
        }

        public bool ReadToWord(string Word)
        {
            if (null == Word)
                throw new ArgumentNullException("Word");

            string word;
            while ((word = NextWord()) != null)
            {
                // Matching ignores case and consumes every word up to and including the match; on
                // false the input is used up.
                if (0 == String.Compare(Word, word, true))
                    return true;
            }

            return false;
        }

        public string ReadToWords(string [] Words)
        {
            if (null == Words)
                throw new ArgumentNullException("Words");

            if (Words.Length == 0)
                throw new ArgumentException("Words");

            string word;
            while ((word = NextWord()) != null)
            {
                foreach (string candidate in Words)
                {
                    // For each word the candidates are tried in array order, and the returned
                    // value is the candidate as given, not the word as read.
                    if (0 == String.Compare(candidate, word, true))
                        return candidate;
                }
            }

            return null;
        }

        public bool NoEmptyStirng
        {
            get { return m_noemptystring; }
            set { m_noemptystring = value; }
        }

        public bool NoCommentStrings
        {
            get { return m_nocommentstrings; }
            set { m_nocommentstrings = value; }
        }
        #endregion Methods

        #region Internal parsing
        /// <summary>
        /// Delimiter and EndOfWord end the scan; the other states say what the current character
        /// belongs to.
        /// </summary>
        enum ParserState
        {
            None,
            LineComment,
            MultiLineComment,
            QuotaString,
            Delimiter,
            EndOfWord
        }

        protected string readNextWord(bool Peek)
        {
            resetbuffer();

            int pos = m_position;
            int wordStartPos = pos;
            int quotaStartPos = 0;
            ParserState state = ParserState.None;
            // nextChar appends further lines on demand, so a quote or block comment can run across
            // lines. The loop stops at end of input or on a terminal state.
            while (nextChar(pos) && 
                (ParserState.Delimiter != state && ParserState.EndOfWord != state))
            {
                switch (state)
                {
                    case ParserState.QuotaString:
                        if (isCloseQuota(m_buffer, quotaStartPos, pos))
                        {
                            state = ParserState.EndOfWord;
                        }
                        break;
                    case ParserState.LineComment:
                        if ('\n' == m_buffer[pos])
                        {
                            state = ParserState.Delimiter;
                        }
                        break;
                    case ParserState.MultiLineComment:
                        if (isCloseMultilineComment(m_buffer, quotaStartPos, pos))
                        {
                            state = ParserState.EndOfWord;
                        }
                        break;
                    case ParserState.None:
                        // Quote and comment openers are tested before delimiters because quotes,
                        // '/' and '#' count as punctuation and would otherwise end the word.
                        if (isOpenQuota(m_buffer, pos))
                        {
                            state = ParserState.QuotaString;
                            quotaStartPos = pos;
                        }
                        else if (isOpenMultilineComment(m_buffer, pos))
                        {
                            state = ParserState.MultiLineComment;
                            quotaStartPos = pos;
                        }
                        else if (isOpenLineComment(m_buffer, pos))
                        {
                            state = ParserState.LineComment;
                        }
                        else if (isWordDelimiter(m_buffer, pos))
                        {
                            state = ParserState.Delimiter;
                        }
                        break;
                }


                // A delimiter met after word characters is not consumed, so it starts the next
                // call, while a delimiter at the start becomes a one-character word. Example: on
                // 'foo bar' the first call stops at the space and returns 'foo'. The next call
                // takes ' ', trims it to empty and recurses to return 'bar'.
                if (ParserState.Delimiter != state || pos == wordStartPos)
                    ++pos;
            }

            string next = null;
            if (pos != wordStartPos && m_buffer != null)
            {
                next = m_buffer.Substring(wordStartPos, pos - wordStartPos);

                if (NoEmptyStirng)
                {
                    next = next.Trim();
                    if (String.Empty == next)
                        return nextString(pos, Peek);
                }

                if (NoCommentStrings)
                {
                    // The token is checked from its first character, and a comment token is
                    // skipped by reading the next word instead.
                    if (isOpenLineComment(next, 0) || isOpenMultilineComment(next, 0))
                    {
                        return nextString(pos, Peek);
                    }
                }
            }

            // A peek leaves m_position alone, though lines read ahead stay in the buffer for the
            // next call.
            if (!Peek)
                m_position = pos;

            return next;
        }

        private string nextString(int pos, bool Peek)
        {
            object context = null;
            // For a peek the state is saved first because the recursive call trims the buffer and
            // moves m_position; finally restores it whether or not the read throws. Each skipped
            // token adds one level of recursion.
            if (Peek)
                context = SaveContext();

            m_position = pos;
            try
            {
                return readNextWord(Peek);
            }
            finally
            {
                if (null != context)
                    RestoreContext(context);
            }
        }

        private bool nextChar(int pos)
        {
            if (m_buffer != null && pos < m_buffer.Length)
                return true;

            string line = readLine();
            if (null == line)
                return false;

            if (line == String.Empty)
                line = "\n";

            if (m_buffer == null)
                m_buffer = line;
            else
            {
                // Lines are joined with '\n', which ends a line comment and acts as whitespace
                // between words.
                m_buffer += '\n';
                m_buffer += line;
            }

            return true;
        }

        private void resetbuffer()
        {
            // Nothing changes when the buffer already starts at the next word. Otherwise the
            // consumed prefix is dropped, or the next line is read when the whole buffer was used.
            if (0 != m_position || null == m_buffer)
            {
                if (m_buffer != null)
                {
                    if (m_buffer.Length > m_position)
                        m_buffer = m_buffer.Substring(m_position);
                    else
                        m_buffer = readLine();
                }
                else
                    m_buffer = readLine();


                m_position = 0;
            }
        }

        private string readLine()
        {
            StringBuilder line = new StringBuilder(1024);
            int inCh;
            while ((inCh = m_reader.Read()) != -1)
            {
                char ch = (char)inCh;
                // A '\n' ends the line only once something has been collected, so blank lines are
                // skipped, and '\r' and '\n' are never stored. Example: 'a\r\n\r\nb' yields 'a'
                // and then 'b'. The last line needs no newline, and null means no characters
                // remain.
                if ('\n' == ch && line.Length > 0)
                    break;

                switch (ch)
                {
                    case '\r' :
                    case '\n' :
                        break;
                    default :
                        line.Append(ch);
                        break;
                }
            }

            if (0 == line.Length)
                return null;

            return line.ToString();
        }
        #endregion Internal parsing

        #region Contexts
        private class ParserContext
        {
            internal string Buffer;
            internal int Position;
            internal long StreamPosition;

            public ParserContext()
            {
            }
        }

        public object SaveContext()
        {
            ParserContext context = new ParserContext();
            context.Buffer = m_buffer;
            context.Position = m_position;
            context.StreamPosition = m_reader.BaseStream.Position;
            return context;
        }

        public void RestoreContext(object SavedContext)
        {
            if (null == SavedContext)
                throw new ArgumentNullException("SavedContext");

            ParserContext context = SavedContext as ParserContext;
            if (null == context)
                throw new InvalidCastException("Invalid type of SavedContext");

            m_reader.BaseStream.Position = context.StreamPosition;
            m_buffer = context.Buffer;
            m_position = context.Position;
        }
        #endregion Contexts

        #region Overridables
        protected virtual bool isOpenQuota(string data, int position)
        {
            return ('\"' == data[position] || '\'' == data[position]);
        }

        protected virtual bool isOpenMultilineComment(string data, int position)
        {
            return false;
        }

        protected virtual bool isOpenLineComment(string data, int position)
        {
            return false;
        }

        protected virtual bool isWordDelimiter(string data, int position)
        {
            // Char.IsPunctuation covers '.', '-', '_' and brackets, so these split words, while
            // symbols such as '+' or '$' stay inside them.
            return (Char.IsWhiteSpace(data, position) ||
                Char.IsSeparator(data, position) ||
                Char.IsPunctuation(data, position));
        }


        protected virtual bool isCloseQuota(string data, int startposition, int position)
        {
            return (data[position] == data[startposition]);
        }

        protected virtual bool isCloseMultilineComment(string data, int startposition, int position)
        {
            // Reached only if a subclass opens block comments without overriding this, since the
            // base opener never matches.
            throw new InvalidOperationException();
        }
        #endregion Overridables

        public static string UnQuoteString(string Text)
        {
            if (null == Text)
                return null;

            Text = Text.Trim();
            // After trimming, one matching pair of double or single quotes is stripped; a lone
            // quote or mismatched ends come back as trimmed text. Example: '  "abc" ' gives abc.
            if (Text.Length > 1 && Text.StartsWith("\"") && Text.EndsWith("\""))
            {
                return Text.Substring(1, Text.Length - 2);
            }
            else if (Text.Length > 1 && Text.StartsWith("'") && Text.EndsWith("'"))
            {
                return Text.Substring(1, Text.Length - 2);
            }
            else
                return Text;
        }

        #region IDisposable Members

        public void Close()
        {
            if (m_reader != null)
                m_reader.Close();
        }

        public void Dispose()
        {
            Close();
        }

        #endregion IDisposable Members
    }
}
