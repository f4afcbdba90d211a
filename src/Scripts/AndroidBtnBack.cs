/*
 * Keeps a most-recent-first stack of open windows, fed by the WindowChange and CloseWindow events,
 * and decides what the Android back button does. OnClick closes the top window and reopens the one
 * beneath it. With no windows open it quits at login, asks to quit while loading, or otherwise
 * acts on the camera state. Init must run before OnClick, since every static path goes through the
 * single instance it creates.
 */
using UnityEngine.Events;
using System.Collections.Generic;

public class AndroidBtnBack
{
    private static AndroidBtnBack btnBack;
    private List<BackInfo> list;

    public static void Init()
    {
        btnBack = new AndroidBtnBack();

        EventCenter.AddListener( "WindowChange", new UnityAction<object>( btnBack.OnWindowOpen ) );
        EventCenter.AddListener( "CloseWindow", new UnityAction<object>( btnBack.OnWindowClose ) );

        btnBack.list = new List<BackInfo>();
    }

    private void OnWindowOpen( object obj )
    {
        BackInfo bi = (BackInfo) obj;

        // A window reopened under the same name is moved to the front rather than listed twice;
        // breaking right after Remove keeps the foreach from touching the changed list.
        foreach ( BackInfo item in list )
        {
            if ( item.name.Equals( bi.name ) )
            {
                list.Remove( item );
                break;
            }
        }

        list.Insert( 0 , bi );
    }

    private void OnWindowClose( object obj )
    {
        BackInfo bi = (BackInfo) obj;

        if ( bi.isCleanList )
        {
            list.Clear();
            return;
        }

        for ( int i = 0; i < list.Count; i++ )
        {
            if ( bi.name.Equals( list[i].name ) )
            {
                list.RemoveAt( i );
                break;
            }
        }
    }


    public static void OnClick()
    {
        if ( UIQuit.isForce )
            return;

        if ( btnBack.list.Count > 0 )
        {
            DisposeWindow();
        }
        else if ( Global.gameStatus == GameStatus.Login )
        {
            UnityEngine.Application.Quit();
        }
        else if(Global.gameStatus == GameStatus.Loading)
        {
            UIQuit.Show();
        }
        else
        {
            DisposeCamera();
        }
    }

    private static void DisposeWindow()
    {
        if ( btnBack.list[0].close != null )
            btnBack.list[0].close();

        // Count is checked again because the close callback can empty the list, for instance by
        // raising CloseWindow; otherwise the new top window is reopened.
        if ( btnBack.list.Count > 0 && btnBack.list[0].open != null )
            btnBack.list[0].open();
    }

    private static void DisposeCamera()
    {
        switch ( Global.camera.status )
        {
            case CameraStatus.Island:
                CoroutineProxy.Start(Global.camera.Play(CameraStatus.Play, 0f));
                break;
            case CameraStatus.Play:
            case CameraStatus.Attack:
            case CameraStatus.Steal:
            case CameraStatus.StealSelected:
                UIQuit.Show();
                break;
        }
    }
}

public class BackInfo
{
    public string name;
    public bool isCleanList;
    public UnityAction open;
    public UnityAction close;

    public BackInfo( string name )
    {
        this.name = name;
    }
}
