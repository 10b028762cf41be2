using Xamarin.Forms;

namespace DorneVel
{
    /// <summary>
    /// The application. Its first page is the one the setup leads to: the setup page while the
    /// phone has no configuration, the worker choice on a phone shared by several workers, else
    /// the home page.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            TelConfig config = new ClassDataBD().GetTelConfig();
            if (config == null)
            {
                MainPage = new FormPremiereSynchro(new ViewModelProgressBar());
            }
            else if (config.CodeAidant == null || config.CodeAidant == "")
            {
                MainPage = new FormHomeSansAidant(new ViewModelHomeSansAidant());
            }
            else
            {
                MainPage = new FormHome(new ViewModelHome());
            }
        }
    }
}
