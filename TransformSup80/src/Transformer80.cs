/*
 * Extends Transformer76 with an XSL version of "80", a fixed description and four supported
 * Zalnotor versions, built once per instance.
 */
using TransformSup76;
using System;

namespace TransformSup80
{
    public class Transformer80 : Transformer76
    {
        private Version[] m_supportedZalnotorVersion;
        private const string m_xslVersion = "80";

        public override string XslVersion
        {
            get
            {
                return m_xslVersion;
            }
        }

        public override string TransformerDescription
        {
            get
            {
                return "Transformer for Zalnotor 8.0 based on XSLT transformations";
            }
        }

        public Transformer80()
        {
            // Version(8, 1) leaves Build at -1, so it is a separate entry from 8.1.1.
            m_supportedZalnotorVersion = new Version[]{new Version(8, 0), new Version(8, 1), new Version(8, 1,1), new Version(8,2)};
        }

        /// <summary>
        /// Returns the field's own array rather than a copy, so every caller shares one instance.
        /// </summary>
        public override Version[] GetSupportedZalnotorVersions()
        {
            return m_supportedZalnotorVersion;
        }
    }
}
