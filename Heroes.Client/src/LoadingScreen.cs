using UnityEngine;

public class LoadingScreen : Window
{
  private float _targetProgressValue = 0f;
  private float _progressValue = 0f;
  private bool _finished;

  public LoadingScreen()
  {
  }

  public void SetFinished()
  {
    this._finished = true;
    this._targetProgressValue = 1f;
    this._progressValue = 1f;
  }

  public void SetProgress(float progress)
  {
    this._targetProgressValue = progress;
    // Only a lower target snaps the bar back immediately; a higher target is approached gradually
    // in OnUpdate.
    if (this._progressValue <= progress)
      return;
    this._progressValue = progress;
    Utils.SetProgress(this.gameObject, "Progress", this._progressValue);
  }

  public void SetProgressText(string value)
  {
    Utils.SetText(this.gameObject, "ProgressText", value);
  }

  /// <summary>
  /// Whether the progress bar is still moving toward its target value.
  /// </summary>
  /// <returns>Whether the window is being animated.</returns>
  public bool IsAnimating()
  {
    // Exact equality is reachable because OnUpdate clamps the value onto the target.
    return this._progressValue != this._targetProgressValue;
  }

  protected override void OnInitialize()
  {
    base.OnInitialize();
  }

  protected override void OnUpdate()
  {
    base.OnUpdate();
    // Fills at one full bar per second: going from 0.2 to 0.7 takes half a second.
    this._progressValue += Time.deltaTime;
    // The clamp caps the bar at the target, so the window stops only once the target itself
    // reaches 1, which SetFinished also sets.
    this._progressValue = Mathf.Clamp(this._progressValue, 0.0f, this._targetProgressValue);
    Utils.SetProgress(this.gameObject, "Progress", this._progressValue);
    if (!this._finished || this._progressValue < 1.0)
      return;
    this.Stop();
  }

  public override void Run()
  {
    base.Run();
    this.IsModal = true;
    this.SetProgress(0f);
    this.SetProgressText(string.Empty);
  }

  /// <summary>
  /// Going back from the loading screen always quits.
  /// </summary>
  public override void GoBack()
  {
    Utils.Quit();
  }
}
