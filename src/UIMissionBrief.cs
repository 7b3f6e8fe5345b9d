/*
 * Plays the intro mission briefing. Enabling the screen hides every panel, icon, joiner and the
 * path, fades in, and one second later shows the first dialog. ShowNextDialog schedules the second
 * and third dialogs. The public Show* methods pop panels in with TweenScale, whose completion
 * callbacks turn on joiners or the path, and the tower's callback also starts the shifty icon.
 * Once ShowContinue is called, any action press fades out and loads stage 1 of act 0.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using System.Collections;
using InControl;

public class UIMissionBrief : UIBaseMenu
{
  [SerializeField] private GameObject m_continue;

  [SerializeField] private Image[] m_towerSections;

  [SerializeField] private AnimationCurve m_towerTweenCurve;
  [SerializeField] private float m_towerTweenTime = 0.5f;
  [SerializeField] private float m_towerTweenDelay = 0.2f;
  [SerializeField] private float m_towerStartScaleX = 2.0f;
  [SerializeField] private float m_towerStartScaleY = 0.01f;
  [SerializeField] private RectTransform m_towerPanel;
  /// <summary>
  /// Callback type TweenScale runs after it sets the final scale.
  /// </summary>
  private delegate void TweenComplete();
  /// <summary>
  /// Each tween field holds the running coroutine for one element, so a separate tween can run on
  /// each element at the same time.
  /// </summary>
  private IEnumerator m_towerTween;

  [SerializeField] private AnimationCurve m_bossTweenCurve;
  [SerializeField] private float m_bossTweenTime = 0.5f;
  [SerializeField] private float m_bossTweenDelay = 0.2f;
  [SerializeField] private float m_bossStartScaleX = 2.0f;
  [SerializeField] private float m_bossStartScaleY = 0.01f;
  [SerializeField] private RectTransform m_bossPanel;
  [SerializeField] private Image m_bossJoiner;
  private IEnumerator m_bossTween;

  [SerializeField] private AnimationCurve m_missionTweenCurve;
  [SerializeField] private float m_missionTweenTime = 0.5f;
  [SerializeField] private float m_missionTweenDelay = 0.2f;
  [SerializeField] private float m_missionStartScaleX = 2.0f;
  [SerializeField] private float m_missionStartScaleY = 0.01f;
  [SerializeField] private RectTransform m_missionPanel;
  private IEnumerator m_missionTween;

  [SerializeField] private RectTransform m_shiftyIcon;
  [SerializeField] private Image m_shiftyJoiner;
  private IEnumerator m_shiftyIconTween;

  [SerializeField] private RectTransform m_objectiveIcon;
  [SerializeField] private Image m_objectiveJoiner;
  private IEnumerator m_objectiveIconTween;

  [SerializeField] private Image m_path;

  /// <summary>
  /// Counts how many times ShowNextDialog has been called since OnEnable reset it to 0.
  /// </summary>
  private int m_currentDialogIdx;


  protected override void OnEnable () {
    base.OnEnable();

    if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded) {
      return;
    }

    m_continue.SetActive(false);

    for (int i = 0; i < m_towerSections.Length; ++i) {
      m_towerSections[i].enabled = false;
    }

    // Zero scale hides each panel until its tween starts. TweenScale keeps it at zero through its
    // delay and only then snaps it to the start scale.
    m_towerPanel.localScale = Vector3.zero;
    m_bossPanel.localScale = Vector3.zero;
    m_bossJoiner.enabled = false;
    m_missionPanel.localScale = Vector3.zero;
    m_objectiveIcon.localScale = Vector3.zero;
    m_objectiveJoiner.enabled = false;
    m_shiftyIcon.localScale = Vector3.zero;
    m_shiftyJoiner.enabled = false;
    m_path.enabled = false;

    m_currentDialogIdx = 0;

    Game.Instance.UIController.FadeTo(1.0f, 0.0f, 0.25f, OnFadeLoadComplete);

    MasterAudio.TriggerPlaylistClip("LowIntensity");
  }


  protected override void Update () {
    base.Update();
  }


  private void FixedUpdate () {
    // Input is polled only while the continue prompt is visible. It is hidden in the same step, so
    // a held or repeated press can't start the fade twice.
    if (m_continue.activeSelf) {
      if (PlayerOptions.Instance.AnyActionToggled()) {
        MasterAudio.PlaySound(Game.Instance.UIController.SFXSelect, 1.0f);
        // Clears the bindings' input state before the transition begins.
        PlayerOptions.Instance.Bindings.ClearInputState();
        Game.Instance.UIController.FadeTo(0.0f, 1.0f, 0.25f, OnFadeNewGameComplete);
        m_continue.SetActive(false);
      }
    }
  }


  private void OnFadeLoadComplete () {
    // Invoke looks up methods by name string, so renaming ShowDialog1, 2 or 3 would silently break
    // the scheduled call.
    Invoke("ShowDialog1", 1.0f);
  }


  private void OnFadeNewGameComplete () {
    MasterAudio.ChangePlaylistByName("Master Playlist");
    MasterAudio.TriggerPlaylistClip("Elevator");

    Game game = Game.Instance;
    game.DebugLevelEntry = false;
    game.UIController.SetState(UIController.State.InGame);
    game.LevelManager.LoadAct(0);
    // The briefing skips stage 0 and loads stage 1 of act 0.
    game.LevelManager.LoadStage(1, 0);
  }


  /// <summary>
  /// Left empty so that cancel does nothing during the briefing and the base menu's cancel handling
  /// is bypassed.
  /// </summary>
  public override void OnCancel () {

  }


  public void ShowDialog1 () {
    Game.Instance.UIController.ShowDialog("MissionBrief_Dialog_1");
  }


  public void ShowDialog2 () {
    Game.Instance.UIController.ShowDialog("MissionBrief_Dialog_2");
  }


  public void ShowDialog3 () {
    Game.Instance.UIController.ShowDialog("MissionBrief_Dialog_3");
  }


  public void ShowNextDialog () {
    // The first call moves the index from 0 to 1 and schedules dialog 2. The second call schedules
    // dialog 3. Later calls only increment the index.
    m_currentDialogIdx++;
    if (m_currentDialogIdx == 1) {
      Invoke("ShowDialog2", 1.0f);
    }
    else if (m_currentDialogIdx == 2) {
      Invoke("ShowDialog3", 1.0f);
    }
  }


  public void ShowTower () {
    m_towerPanel.localScale = Vector3.zero;
    m_towerTween = TweenScale(m_towerPanel,
                              new Vector3(m_towerStartScaleX, m_towerStartScaleY, 1.0f),
                              new Vector3(1.0f, 1.0f, 1.0f),
                              m_towerTweenCurve,
                              m_towerTweenTime,
                              m_towerTweenDelay,
                              TowerTweenComplete);
    StartCoroutine(m_towerTween);
  }


  private IEnumerator FadeOutImages (Image[] images) {
    bool needsFade = true;
    float timer = 0.0f;
    // Every image fades from alpha 1 to 0 over one second. Mathf.Lerp clamps its fraction, so once
    // timer reaches 1 all alphas are exactly 0 and the loop ends after yielding that frame. An
    // empty array ends after one frame.
    float time = 1.0f;

    while (needsFade) {
      timer += Time.deltaTime;
      needsFade = false;

      foreach (Image image in images) {
        Color color = image.color;
        color.a = Mathf.Lerp(1.0f, 0.0f, timer / time);
        image.color = color;
        if (color.a != 0.0f) {
          needsFade = true;
        }
      }

      yield return null;
    }
  }


  public void ShowBoss () {
    StartCoroutine(ShowBossInternal());
  }


  private IEnumerator ShowBossInternal () {
    // Yields one frame before resetting and tweening the panel.
    yield return null;
    m_bossPanel.localScale = Vector3.zero;
    m_bossTween = TweenScale(m_bossPanel,
                              new Vector3(m_bossStartScaleX, m_bossStartScaleY, 1.0f),
                              new Vector3(1.0f, 1.0f, 1.0f),
                              m_bossTweenCurve,
                              m_bossTweenTime,
                              m_bossTweenDelay,
                              BossTweenComplete);
    StartCoroutine(m_bossTween);
  }


  public void ShowMission () {
    StartCoroutine(ShowMissionInternal());
  }


  private IEnumerator ShowMissionInternal () {
    yield return null;
    m_missionPanel.localScale = Vector3.zero;
    m_missionTween = TweenScale(m_missionPanel,
                              new Vector3(m_missionStartScaleX, m_missionStartScaleY, 1.0f),
                              new Vector3(1.0f, 1.0f, 1.0f),
                              m_missionTweenCurve,
                              m_missionTweenTime,
                              m_missionTweenDelay,
                              MissionTweenComplete);
    StartCoroutine(m_missionTween);
  }


  private void MissionTweenComplete () {
    m_path.enabled = true;
  }


  private void BossTweenComplete () {
    m_bossJoiner.enabled = true;
  }


  public void ShowShiftyIcon () {
    StartCoroutine(ShowShiftyIconInternal());
  }


  private IEnumerator ShowShiftyIconInternal () {
    // WaitForSeconds uses scaled time, so this half-second pause follows Time.timeScale.
    yield return new WaitForSeconds(0.5f);
    m_shiftyIcon.localScale = Vector3.zero;
    // The shifty and objective icons reuse the mission panel's curve, timing and start scale.
    m_shiftyIconTween = TweenScale(m_shiftyIcon,
                              new Vector3(m_missionStartScaleX, m_missionStartScaleY, 1.0f),
                              new Vector3(1.0f, 1.0f, 1.0f),
                              m_missionTweenCurve,
                              m_missionTweenTime,
                              m_missionTweenDelay,
                              ShiftyIconTweenComplete);
    StartCoroutine(m_shiftyIconTween);
  }


  private void ShiftyIconTweenComplete () {
    m_shiftyJoiner.enabled = true;
  }


  public void ShowObjectiveIcon () {
    StartCoroutine(ShowObjectiveIconInternal());
  }


  private IEnumerator ShowObjectiveIconInternal () {
    yield return null;
    m_objectiveIcon.localScale = Vector3.zero;
    m_objectiveIconTween = TweenScale(m_objectiveIcon,
                              new Vector3(m_missionStartScaleX, m_missionStartScaleY, 1.0f),
                              new Vector3(1.0f, 1.0f, 1.0f),
                              m_missionTweenCurve,
                              m_missionTweenTime,
                              m_missionTweenDelay,
                              ObjectiveIconTweenComplete);
    StartCoroutine(m_objectiveIconTween);
  }


  private void ObjectiveIconTweenComplete () {
    m_objectiveJoiner.enabled = true;
  }


  public void ShowContinue () {
    m_continue.SetActive(true);
  }


  private void TowerTweenComplete () {
    // Chains the shifty icon to the end of the tower tween.
    ShowShiftyIcon();
  }


  /// <summary>
  /// After the delay, each frame sets scale to start plus (target − start) × curve(t / time), then
  /// advances t. Example: start (2, 0.01, 1), target (1, 1, 1), curve value 0.5 gives (1.5, 0.505,
  /// 1). After the loop the scale is set exactly to target, because the last frame may stop short.
  /// A time of 0 skips the loop and jumps straight to target.
  /// </summary>
  private IEnumerator TweenScale (RectTransform rt, Vector3 start, Vector3 target, AnimationCurve curve, float time, float delay, TweenComplete completeFunc) {
    yield return new WaitForSeconds(delay);
    rt.localScale = start;
    float t = 0.0f;
    while (t < time) {
      Vector3 diff = target - start;
      rt.localScale = start + (diff * curve.Evaluate(t / time));
      t += Time.deltaTime;
      yield return null;
    }
    rt.localScale = target;
    if (completeFunc != null) {
      completeFunc();
    }
  }
}
