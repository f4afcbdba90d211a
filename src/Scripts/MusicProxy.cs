/*
 * Wraps one looping music track behind a playing flag.
 */
using System;

public class MusicProxy
{
    string audioName;
    bool mPlaying;
    bool loading;
    int audioId;

    public MusicProxy( string audioName )
    {
        this.audioName = audioName;
    }

    public bool playing
    {
        get { return mPlaying; }
        set
        {
            if (mPlaying == value)
            {
                return;
            }
            mPlaying = value;
                
            if (mPlaying)
            {
                // An audioId of zero or less means the track was never started. The first true
                // starts a looped Music play, and later changes only pause and unpause it.
                if (audioId <= 0)
                {
                    audioId = AudioPlayer.Play(new AudioParms(audioName).Type(AudioType.Music).Loop());
                }
                else
                {
                    AudioPlayer.UnPause(audioId);
                }
            }
            else
            {
                AudioPlayer.Pause(audioId);
            }
        }
    }
}
