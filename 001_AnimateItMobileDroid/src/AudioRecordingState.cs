/*
 * Lists the three states of audio recording: stopped, recording or playing.
 */
namespace AnimateItMobile.Droid
{
    public enum AudioRecordingState
    {
        Stopped,
        Recording,
        Playing
    }
}
