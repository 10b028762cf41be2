using Android.App;
using Android.Content;
using Android.Media;

namespace DorneVel.Droid
{
    public class AudioService : IAudio
    {
        private MediaPlayer _mediaPlayer;


        public AudioService()
        {
        }

        /// <summary>
        /// Only the four known names play; any other name plays nothing but still returns true.
        /// Each player releases itself once its sound has played.
        /// </summary>
        public bool PlayMp3File(string fileName)
        {
            switch (fileName)
            {
                case "notif.mp3":
                    // Each call makes a new player, so overlapping sounds can play at once.
                    _mediaPlayer = MediaPlayer.Create(Application.Context, Resource.Raw.notif);
                    _mediaPlayer.Start();
                    break;
                case "fininter.mp3":
                    // The name "fininter.mp3" plays the instantnotif resource.
                    _mediaPlayer = MediaPlayer.Create(Application.Context, Resource.Raw.instantnotif);
                    _mediaPlayer.Start();
                    break;
                case "petitfininter.mp3":
                    _mediaPlayer = MediaPlayer.Create(Application.Context, Resource.Raw.petitfininter);
                    _mediaPlayer.Start();
                    break;
                case "message.mp3":
                    _mediaPlayer = MediaPlayer.Create(Application.Context, Resource.Raw.message);
                    _mediaPlayer.Start();
                    break;
                default:
                    break;
            }
            if (_mediaPlayer != null)
                _mediaPlayer.Completion += (sender, e) => ((MediaPlayer)sender).Release();
            return true;
        }

        /// <summary>
        /// The file name is ignored; this always plays the notif sound.
        /// </summary>
        public bool PlayWavFile(string fileName)
        {
            _mediaPlayer = MediaPlayer.Create(Application.Context, Resource.Raw.notif);
            _mediaPlayer.Start();
            _mediaPlayer.Completion += (sender, e) => ((MediaPlayer)sender).Release();
            return true;
        }
    }
}
