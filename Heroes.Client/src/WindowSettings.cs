/*
 * Per-window inspector settings read by WindowManager: an optional music clip with its fade
 * duration, used while this is the highest running window with music, and a fullscreen flag that
 * hides running windows sorted below it.
 */
using UnityEngine;

public class WindowSettings : MonoBehaviour
{
    [SerializeField]
    private AudioClip _music;

    [SerializeField]
    private bool _fullscreen;

    public float MusicFadeDuration = 0.5f;

    public AudioClip Music
    {
        get
        {
            return _music;
        }
    }

    public bool Fullscreen
    {
        get
        {
            return _fullscreen;
        }
    }

    void Start ()
    {
       
    }
	
	void Update () {
	}
}
/// <summary>
/// Named integer layer values ranging from -3 up to 200; under WindowManager's ascending sort,
/// larger layers are drawn nearer and above smaller ones.
/// </summary>
public class WindowLayers
{
    public const int Map = -3;

    public const int GamePanel = -2;

    public const int MapSelectionGamePanel = -1;
    
    public const int TopGamePanel = 5;

    public const int BattleWindow = 7;

    public const int OnlineBattlePopup = 8;
    
    public const int TutorialManager = 20;

    public const int GameMessages = 40;

    public const int LoadingScreen = 45;
    
    public const int SystemMessages = 50;

    public const int ScreenLocker = 100;

    public const int QuitWindow = 200;
}
