using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneVel
{
    public partial class IncomingViewCell : ViewCell
    {
        public IncomingViewCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sender is the context action's MenuItem; its BindingContext is the message row,
        /// whose ID selects the stored message to delete.
        /// </summary>
        public void OnDelete(object sender, EventArgs e)
        {
            ClassDataBD data = new ClassDataBD();
            int id = ((ViewModelMessagerie)((MenuItem)sender).BindingContext).ID;
            data.delMsg(id);
        }
    }

}
