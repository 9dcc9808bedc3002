/*
 * Reveals a Text component's content one character per _letterPause seconds. PlayAnimation stores
 * the current text as the message, clears the text and makes clicks call NextChapter. NextChapter
 * jumps ahead to the next line break, or raises OnFinished once no text is left.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextTyper : MonoBehaviour
{
    public AudioClip _typeSound1;
    public AudioClip _typeSound2;

    string _message;
    Text _textComp;

    int _currentPosition;
    float _currentTime;

    bool _playing;

    public event System.Action OnFinished;

    public float _letterPause = 0.05f;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        _currentTime += Time.deltaTime;
        // At 0.05 s per letter, 0.23 s elapsed shows 4 letters; the position is clamped to the
        // message length.
        var pos = Mathf.FloorToInt(_currentTime / _letterPause);
        pos = Mathf.Clamp(pos, 0, _message.Length);

        if (pos != _currentPosition)
        {
            _currentPosition = pos;
            UpdateText();
        }
    }

    void UpdateText()
    {
        if (_currentPosition > 0)
            _textComp.text = _message.Substring(0, _currentPosition);
        else
            _textComp.text = string.Empty;
    }

    /// <summary>
    /// After a jump, any run of newlines is skipped, and the elapsed time is reset to match the new
    /// position so Update keeps typing from there.
    /// </summary>
    public void NextChapter()
    {
        for (var p = _currentPosition; p < _message.Length; p++)
        {
            if (_message[p] == '\n' || p == _message.Length - 1)
            {
                while (p < _message.Length && _message[p] == '\n')
                    p++;

                _currentPosition = p;
                _currentTime = _currentPosition * _letterPause;
                UpdateText();
                return;
            }
        }

        if (OnFinished != null)
            OnFinished();

    }

    public void PlayAnimation()
    {
        _textComp = GetComponent<Text>();
        _message = _textComp.text;
        _textComp.text = string.Empty;

        _currentPosition = 0;
        _currentTime = 0;
        _playing = true;
        UpdateText();

        gameObject.ApplyClickAction(() => NextChapter());
    }

    public bool IsAnimationPlaying()
    {
        // Counts as playing while the shown text is shorter than the message; an empty message
        // never counts as playing.
        return _textComp.text.Length != _message.Length && _message.Length != 0;
    }
}
