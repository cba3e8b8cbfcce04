// Stand-in for WebServices20.BindingExtenions.ClearUsernameBinding: a binding that sends the
// client's user name and password in the SOAP message over plain HTTP.
using System.ServiceModel.Channels;
using System.Text;

namespace WebServices20.BindingExtenions
{
    public class ClearUsernameBinding : Binding
    {
        private MessageVersion _messageVersion = MessageVersion.Soap11;

        public override string Scheme => "http";

        public void SetMessageVersion(MessageVersion messageVersion)
        {
            _messageVersion = messageVersion;
        }

        public override BindingElementCollection CreateBindingElements()
        {
            // The user name token goes in the message's security header; the transport stays
            // plain HTTP, which AllowInsecureTransport permits.
            var security = SecurityBindingElement.CreateUserNameOverTransportBindingElement();
            security.AllowInsecureTransport = true;

            return new BindingElementCollection
            {
                security,
                new TextMessageEncodingBindingElement(_messageVersion, Encoding.UTF8),
                new HttpTransportBindingElement()
            };
        }
    }
}
