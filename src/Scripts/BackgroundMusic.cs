/*
 * Switches between the normal and dungeon music loops, playing dungeon music only while the game
 * is Playing with the camera in Dungeon. The proxies are created after a three-second delay and
 * checked every ninth frame.
 */
using UnityEngine;
using System.Collections;

public class BackgroundMusic : MonoBehaviour
{
    MusicProxy normal;
    MusicProxy dungeon;

    IEnumerator Start()
    {
        yield return new WaitForSeconds( 3 );

        normal = new MusicProxy( "BackgroundMusic.mp3" );
        dungeon = new MusicProxy( "DungeonBackgroundMusic.mp3" );
    }

    void Update()
    {
        if (Time.frameCount % 9 != 0)
        {
            return;
        }

        bool n = Global.gameStatus != GameStatus.Playing || Global.camera.status != CameraStatus.Dungeon;

        if ( normal != null ) normal.playing = n;
        if ( dungeon != null ) dungeon.playing = !n;
    }
}
