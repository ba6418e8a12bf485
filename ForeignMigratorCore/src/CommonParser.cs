namespace ForeignMigratorCore
{
	using System.IO;
	using System.Text;
    using ForeignMigratorCore.Logger;

	public class CommonParser : Parser
	{
        public CommonParser(string Text) :
            base(Text)
        {
        }

        public CommonParser(BinaryReader reader)
            : base(reader)
        { }

        public CommonParser(string Data, bool LoadFromFile)
            : base(Data, LoadFromFile) { }

        public CommonParser(string Data, bool LoadFromFile, Encoding Encoder)
            : base(Data, LoadFromFile, Encoder) { }

        #region Internal parsing
        protected override bool isOpenQuota(string data, int position)
        {
            return ('\"' == data[position] || '\'' == data[position]);
        }

        protected override bool isOpenMultilineComment(string data, int position)
        {
            if (data.Length > position + 1)
                return ('/' == data[position] && '*' == data[position + 1]);
            return false;
        }

        protected override bool isOpenLineComment(string data, int position)
        {
            // Line comment begin with # or //
            if ('#' == data[position])
                return true;

            // The current character is already known to be '/', so comparing the next character
            // with it matches exactly '//'; the length check keeps the look-ahead inside the
            // buffer.
            if (data.Length > position + 1 && 
                '/' == data[position] && data[position + 1] == data[position])
                return true;

            return false;
        }

        protected override bool isWordDelimiter(string data, int position)
        {
            if (base.isWordDelimiter(data, position))
                return true;
            
            return false;
        }

        /// <summary>
        /// Called only for positions after the opening quote, so position - 1 never falls before
        /// the start of the buffer. Example: in "a\"b" the middle quote follows a backslash, so the
        /// string runs on to the last quote.
        /// </summary>
        protected override bool isCloseQuota(string data, int startposition, int position)
        {
            // stop if we found closing quota and there is no backslash before
            if (data[position] == data[startposition] &&
                data[position - 1] != '\\')
                return true;
            else
                return false;
        }


        protected override bool isCloseMultilineComment(string data, int startposition, int position)
        {
            return (position > 1 && '*' == data[position - 1] && '/' == data[position]);
        }
        #endregion Internal parsing
	}
}
