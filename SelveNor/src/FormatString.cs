/*
 * Named format texts, each pairing its field name as a key with an English default; the private
 * constructor limits instances to the static fields declared here.
 */
namespace SelveNor
{
    /// <summary>
    /// A named, localizable format text with its default (English) value.
    /// </summary>
    public sealed class FormatString
    {
        public static readonly FormatString AttachmentSeparator = new FormatString(nameof(AttachmentSeparator), "; ");
        public static readonly FormatString FileNameAndFolder = new FormatString(nameof(FileNameAndFolder), "{0} ({1})");

        readonly string name;

        FormatString(string name, string defaultValue)
        {
            this.name = name;
            DefaultValue = defaultValue;
        }

        public string DefaultValue { get; }

        /// <summary>
        /// Yields the key, not the format text, which only DefaultValue holds.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }
}
