/*
 * Contract for playing an audio file given its name, with separate MP3 and WAV methods that each
 * return a bool.
 */
namespace DorneVel
{
    public interface IAudio
    {

        bool PlayMp3File(string fileName);

        bool PlayWavFile(string fileName);
    }
}
