/*
 * Chooses a chat row template for each message: items whose Sens equals "R" get the incoming cell,
 * others the outgoing cell; both templates are built once and reused.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Net.Http;

namespace DorneVel.Droid
{
    class MyDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate incomingDataTemplate;
        private readonly DataTemplate outgoingDataTemplate;

        public MyDataTemplateSelector()
        {

            // Retain instances!
            this.incomingDataTemplate = new DataTemplate(typeof(IncomingViewCell));
            this.outgoingDataTemplate = new DataTemplate(typeof(OutgoingViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {

            var chat = item as ViewModelMessagerie;
            // Items that are not ViewModelMessagerie get no template.
            if (chat == null)
                return null;


            return (chat.Sens == "R") ? this.incomingDataTemplate : this.outgoingDataTemplate;


        }
    }
}
