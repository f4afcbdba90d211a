/*
 * Places the sun or moon once at startup along a fixed path according to the local hour. From
 * 12:00 to 19:59 the sun moves from _sunFrom to _sunTo and shrinks. From 20:00 the moon rises from
 * _moonFrom to _moonTo and grows, and after midnight it runs back the other way. From 6:00 to
 * 11:59 both are hidden. Awake must set the endpoints before Start reads them.
 */
using UnityEngine;
using System;

public class SunCircle : MonoBehaviour {
    public GameObject _sun;
    public GameObject _moon;

    private Vector3 _sunFrom, _sunTo;
    private Vector3 _sunScaleStart, _sunScaleEnd;
    private Vector3 _moonFrom, _moonTo;
    private Vector3 _moonScaleStart, _moonScaleEnd;

    void Awake()
    {
        _sunFrom = new Vector3(0.859f, 2.549f, 2.8f);
        _sunTo = new Vector3(1.019f, 0.27f, 2.8f);
        _sunScaleStart = new Vector3(1, 1, 1f);
        _sunScaleEnd = new Vector3(0.5f, 0.5f, 0.5f);

        _moonFrom = new Vector3(1.019f, 0.38f, 2.8f);
        _moonTo = new Vector3(1.0014f, 2.309f, 2.8f);
        _moonScaleStart = new Vector3(0.4f,0.4f,0.4f);
        _moonScaleEnd = new Vector3(0.9f, 0.9f, 0.9f);

        _moon.transform.localEulerAngles = new Vector3(0, 180, 0);
    }

    // Use this for initialization
    void Start() {
        float time = 0;
        float deltaTime = 0;

        if ( DateTime.Now.Hour >= 12 && DateTime.Now.Hour <= 19 )
        {
            _moon.SetActive( false );
            deltaTime = 420;
            // k is minutes since noon over the 420-minute span, e.g. 15:30 gives 210 / 420 = 0.5.
            // At 19:59 k is about 1.14, which Vector3.Lerp clamps to 1.
            time = (DateTime.Now.Hour - 12) * 60 + DateTime.Now.Minute;

            _sun.SetActive( true );
            float k = time / deltaTime;

            _sun.transform.localPosition = Vector3.Lerp( _sunFrom , _sunTo , k );
            _sun.transform.localScale = Vector3.Lerp( _sunScaleStart , _sunScaleEnd , k );
        }
        else if ( DateTime.Now.Hour >= 20 )
        {
            _sun.SetActive( false );
            deltaTime = 240;
            time = (DateTime.Now.Hour - 20) * 60 + DateTime.Now.Minute;

            _moon.SetActive( true );
            float k = time / deltaTime;

            Vector3 v = Vector3.Lerp( _moonFrom , _moonTo , k );
            Vector3 s = Vector3.Lerp( _moonScaleStart , _moonScaleEnd , k );
            _moon.transform.localPosition = v;
            _moon.transform.localScale = s;
            
        }
        else if ( DateTime.Now.Hour <= 5 )
        {
            _sun.SetActive( false );
            deltaTime = 300;
            time = DateTime.Now.Hour * 60 + DateTime.Now.Minute;

            _moon.SetActive( true );
            float k = time / deltaTime;

            // The endpoints are swapped so the moon starts at midnight where the evening arc
            // ended. For example, 02:30 gives 150 / 300 = 0.5, halfway back.
            Vector3 v = Vector3.Lerp( _moonTo , _moonFrom , k );
            Vector3 s = Vector3.Lerp( _moonScaleEnd , _moonScaleStart , k );
            _moon.transform.localPosition = v;
            _moon.transform.localScale = s;
        }
        else
        {
            _sun.SetActive( false );
            _moon.SetActive( false );
        }
    }
}
