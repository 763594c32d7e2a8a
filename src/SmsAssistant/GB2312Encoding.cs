using System.Text;

namespace SmsAssistant
{
    /// <summary>
    /// Encodes text as GB2312 does, through the framework's code page 936.
    /// </summary>
    public class GB2312Encoding
    {
        static GB2312Encoding()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public byte[] GetBytes(string s)
        {
            return Encoding.GetEncoding(936).GetBytes(s);
        }
    }
}
