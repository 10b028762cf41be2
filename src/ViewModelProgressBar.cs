/*
 * Holds the state of a busy indicator for binding. lanceAI turns Visible and Running on together,
 * and initAI turns both off, each setter raising its own notification. Text is set separately and
 * neither method changes it.
 */
namespace DorneVel
{
    public class ViewModelProgressBar : ViewModelBase  
    {
        private bool _visible;
        private string _text;
        private bool _running;

        public bool Visible
        {
            get => _visible;
            set
            {
                _visible = value;
                RaisePropertyChanged("Visible");
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        public bool Running
        {
            get => _running;
            set
            {
                _running = value;
                RaisePropertyChanged("Running");
            }
        }

        public void initAI()
        {
            Visible = false;
            Running = false;
        }

        public void lanceAI()
        {
            Visible = true;
            Running = true;
        }
    }
}
