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
        /// The sender must be the TELMsg itself; its ID selects the stored message to delete.
        /// </summary>
        public void OnDelete(object sender, EventArgs e)
        {
            ClassDataBD data = new ClassDataBD();
            int id = ((TELMsg)sender).ID;
            data.delMsg(id);
        }
    }

}
