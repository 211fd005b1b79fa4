/*
 * Holds a property-change notifier and plain classes with public fields for a token/secret pair
 * and for account details.
 */
using System.ComponentModel;

namespace Dropbox
{
    public class Responses
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot make the call fail.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }        
    }

    public class Token
    {
        public string token;
        public string secret;
    }


    public class AccountInfoResponse
    {
        public string country;
        public string display_name;
        public QuotaInfoResponse quota_info;
        public string uid;
        public string referral_link;
        public string email;
    }
}
