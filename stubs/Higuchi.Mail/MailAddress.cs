// Stand-in for the Higuchi mail library (no registry here serves it): only the members that
// EmailUtilsMy calls. The address check is System.Net.Mail's.
namespace Higuchi.Net.Mail
{
    public class MailAddress
    {
        /// <summary>throws FormatException/ArgumentException on an invalid address</summary>
        public MailAddress(string address)
        {
            Value = new System.Net.Mail.MailAddress(address).Address;
        }

        public string Value { get; private set; }
    }
}
