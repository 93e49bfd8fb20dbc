/*
 * Runs the credits screen. Reset starts the credits music, queues the credit entries and sets a
 * scroll speed so that a fixed scroll distance spans the song's length. Update then moves the
 * items upward every frame, reusing items that have scrolled out and spawning new ones below the
 * last. This continues until the queue is empty and no item is visible. When ShowExtras is set,
 * OnStateEnded steps through PostCredits, Rewarding, Unlocking and Done, driven by animation
 * callbacks, timers in Update and player input. Otherwise any end goes straight to the main menu.
 * _blockInputTime is zeroed on transitions and gates both input and timed advances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using NaughtyAttributes;
using Rewired;

public class UI_ScreenCredits : UI_MenuScreen
{
    /// <summary>
    /// Running total of pixels scrolled, increased on every Scrolling frame.
    /// </summary>
    [ReadOnly]
	public float ScrollDist;

    [SerializeField]
    private RectTransform _scrollWindow;
    [SerializeField]
    private CanvasGroup _canvasGroup;

    [BoxGroup("Credits Data"), SerializeField]
    private Data_Credits _credits;

    [BoxGroup("Scroll Item Reference"), SerializeField]
    private UI_CreditsItem _itemPrefab;

    [BoxGroup("Skip Canvas Reference"), SerializeField]
    private GameObject _skipCanvas;

    [BoxGroup("Post Credits Animation"), SerializeField]
    private LerpTool _postCreditsAnim;
    [BoxGroup("Post Credits Animation"), SerializeField]
    private LerpTool _fadeOut;

    [BoxGroup("Unlock Reference"), SerializeField]
    private GameObject _unlockRikiAndKunioAnim;

    /// <summary>
    /// OnStateEnded moves these forward one step at a time, while Reset puts the screen back into
    /// Scrolling. Rewarding either leads to Unlocking or exits to the main menu.
    /// </summary>
    private enum CreditsState
    {
        Starting,
        Scrolling,
        PostCredits,
        Rewarding,
        Unlocking,
        Done,
    }

    private CreditsState _state = CreditsState.Starting;
    /// <summary>
    /// Pixels per second, recomputed in Reset from the song length.
    /// </summary>
    private float _scrollSpeed = 100;

    /// <summary>
    /// Seconds that input is ignored after a transition, and how long PostCredits and Unlocking
    /// hold before advancing.
    /// </summary>
    private const float _defaultWaitTime = 2;
    /// <summary>
    /// Counts up in Update during PostCredits, Unlocking and Done, and is zeroed on each transition
    /// so the wait restarts.
    /// </summary>
    private float _blockInputTime;

    /// <summary>
    /// Active items in spawn order: First is the oldest, which has scrolled highest, and Last is
    /// the newest. Hidden items stay in the list as a pool for reuse.
    /// </summary>
    private LinkedList<UI_CreditsItem> _creditsItems = new LinkedList<UI_CreditsItem>();
    /// <summary>
    /// Entries not yet placed; Reset fills it and Update takes at most one per frame.
    /// </summary>
    private Queue<Data_Credits.Item> _creditsToShow = new Queue<Data_Credits.Item>();

    /// <summary>
    /// Static flag that turns on the skip button and the post-credits, reward and unlock sequence;
    /// ExitCredits clears it.
    /// </summary>
    public static bool ShowExtras = false;

    public override void Reset()
    {
        // Start music for the credits.
        if (MusicManager.instance)
        {
            MusicManager.instance.SwitchLevelMusic(_credits.CreditsMusicEventFMOD, 0);
        }

        // These objects are looked up by name and hidden, and Update repeats this every frame.
        if (GameObject.Find("Letterbox") != null) GameObject.Find("Letterbox").SetActive(false);
        if (GameObject.Find("DialogSystem") != null) GameObject.Find("DialogSystem").SetActive(false);

        // Fade in!
        base.Reset();

        // Total pixels the credits must scroll while the song plays.
        float required_scroll_distance = 21500;

        // Get the length of the song to ensure Credits is always synced.
        float credit_song_length = MusicManager.instance != null ? MusicManager.instance.GetLength() * 0.001f : 111.3f;

        // Items from an earlier run are hidden, which makes them count as not visible, so they get
        // reused and the first spawn is triggered.
        foreach (var item in _creditsItems)
        {
            item.gameObject.SetActive(false);
        }

        // Empty the queue from the last time we played.
        _creditsToShow.Clear();

        // Fill in all the credits names.
        if (_credits.GetCreditsToShow() != null)
        {
            var credits_to_show = _credits.GetCreditsToShow();
            for (int i = 0; i < credits_to_show.Count; i++)
            {
                _creditsToShow.Enqueue(credits_to_show[i]);
            }
        }

        // For example, a 111.3 second song gives 21500 / 111.3, about 193 pixels per second.
        _state = CreditsState.Scrolling;
        // pixels per second = total pixels / seconds
        _scrollSpeed = required_scroll_distance / credit_song_length;

        _blockInputTime = 0;

        // Hides the unlock animation, re-enables the fade-out object and restores canvas alpha to
        // 1.
        ShowUnlocks(false);

        _skipCanvas.SetActive(ShowExtras);
    }

    public void PlayPostCreditsWhaaa()
    {
        RCGAudio.instance.PlayOneShot(_credits.WhaaaEventFMOD, Vector3.zero);
    }

    /// <summary>
    /// In extras mode, a press within 2 seconds of a transition is ignored; after that, each press
    /// advances one state, and only Done exits. Without extras, any press exits at once.
    /// </summary>
    protected override void OnPlayerDeselected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        // Don't allow exiting until we've unlocked everything and we're not scrolling credits
        if (ShowExtras)
        {
            if (_blockInputTime < _defaultWaitTime)
            {
                return;
            }
            // Perform end clean up.
            if (_state != CreditsState.Done)
            {
                OnStateEnded();
                return;
            }
        }

        ExitCredits(_player);
    }

    protected override void OnPlayerSelected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        // Selecting and deselecting are handled identically.
        OnPlayerDeselected(_player, _selectable, ref _makeSound);
    }

    private void Update()
    {
        if (GameObject.Find("Letterbox") != null) GameObject.Find("Letterbox").SetActive(false);
        if (GameObject.Find("DialogSystem") != null) GameObject.Find("DialogSystem").SetActive(false);

        switch (_state)
        {
            case CreditsState.Scrolling:
                {
                    // Upward shift for this frame; at 193 px/s and 60 fps this is about 3.2 px.
                    Vector2 move_by = Vector2.up * Time.deltaTime * _scrollSpeed;

                    // Set when any active item's min position is still below the window height.
                    bool one_item_is_visible = false;

                    ScrollDist += move_by.y;

                    foreach (var item in _creditsItems)
                    {
                        item.Handle.anchoredPosition += move_by;

                        if (IsItemVisible(item))
                        {
                            one_item_is_visible = true;
                        }
                    }

                    // Nothing left to do, we're done with the credits.
                    if (_creditsToShow.Count <= 0 && one_item_is_visible == false)
                    {
                        OnStateEnded();
                        return;
                    }

                    // At most one new item is spawned per frame.
                    if (IsItemNeeded())
                    {
                        var current_job = _creditsToShow.Dequeue();

                        var item = GetOrCreateItem();
                        // The item gets the title and the names as an array.
                        item.SetCredits(current_job._titleText, current_job._namesByLine.ToArray());
                    }
                }
                break;
            case CreditsState.PostCredits:
            case CreditsState.Unlocking:
                {
                    // Both states advance after 2 seconds. PostCredits is also ended by the
                    // post-credits animation's callback.
                    if (_blockInputTime < _defaultWaitTime)
                    {
                        _blockInputTime += Time.deltaTime;
                    }
                    else
                    {
                        OnStateEnded();
                    }
                }
                break;
            // Holds until GameState reports Running again.
            case CreditsState.Rewarding:
                {
					// wait.
					if (GameState.CurrentState == GameStates.Running)
					{
						OnStateEnded();
					}
                }
                break;
            // Done only counts time, so that OnPlayerDeselected can exit after the 2-second block.
            case CreditsState.Done:
                {
                    if (_blockInputTime < _defaultWaitTime)
                    {
                        _blockInputTime += Time.deltaTime;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// A new item is needed when entries remain and either no item exists, or the newest item is
    /// hidden or its min y has reached 0 or above.
    /// </summary>
    private bool IsItemNeeded()
    {
        if (_creditsToShow.Count > 0)
        {
            if (_creditsItems.Count > 0)
            {
                UI_CreditsItem last = _creditsItems.Last.Value;
                if (!last.gameObject.activeSelf || last.GetHandleMinPosition().y >= 0)
                    return true;
            }
            else
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// When the oldest item is no longer visible, it is moved from the front of the list to the
    /// back instead of creating a new one. The item is placed at the min position of the current
    /// last item, or at zero if the list is empty.
    /// </summary>
    private UI_CreditsItem GetOrCreateItem()
    {
        Vector2 new_position = Vector2.zero;

        UI_CreditsItem reused_item = null;
        if (_creditsItems.Count > 0)
        {
            UI_CreditsItem first = _creditsItems.First.Value;

            // Item is off the bottom of the screen, repurpose it.
            if (!IsItemVisible(first))
            {
                reused_item = first;
                _creditsItems.RemoveFirst();
            }

            if (_creditsItems.Count > 0)
            {
                // This runs after the possible removal, so a reused item is never positioned
                // against itself.
                new_position = _creditsItems.Last.Value.GetHandleMinPosition();
            }
        }

        if (!reused_item)
        {
            reused_item = GameObject.Instantiate<UI_CreditsItem>(_itemPrefab, _scrollWindow);
        }

        _creditsItems.AddLast(reused_item);
        reused_item.Handle.anchoredPosition = new_position;
        reused_item.gameObject.SetActive(true);
        return reused_item;
    }

    /// <summary>
    /// An item counts as visible only while active and while its min y is below the window's
    /// height.
    /// </summary>
    private bool IsItemVisible(UI_CreditsItem _item)
    {
        if (!_item.gameObject.activeSelf)
            return false;
        return _item.GetHandleMinPosition().y < _scrollWindow.rect.height;
    }

    /// <summary>
    /// Hides the parent canvas. If the bonus boss event has fired, the bonus reward is granted
    /// once, guarded by its reward event count; otherwise the normal boss reward is handled the
    /// same way. When a reward was already given, the screen exits. The achievement is set in
    /// either branch.
    /// </summary>
    private void ShowRewards()
    {
        GetComponentInParent<CanvasGroup>().alpha = 0.0f;

        if (EventManager.instance.GetEventTimesFired(_credits.BonusBossEvent) > 0)
		{
			if (EventManager.instance.GetEventTimesFired(_credits.BonusBossRewardEvent) < 1)
			{
				EventManager.instance.CallEvent(_credits.BonusBossRewardEvent);
				UI_ItemPickup.Instance.ShowItemPickupMenu(_credits.BonusBossReward, null);
			}
			else
			{
                ExitCredits(0);
			}

			AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.OMGSeriously, 1);
		}
		else
		{
			if (EventManager.instance.GetEventTimesFired(_credits.BossRewardEvent) < 1)
			{
                EventManager.instance.CallEvent(_credits.BossRewardEvent);
				UI_ItemPickup.Instance.ShowItemPickupMenu(_credits.BossReward, null);
			}
			else
			{
                ExitCredits(0);
			}

			AchievementTracker.Instance.SetAchievementPercentComplete (AchievementTracker.AchievementList.LikeFatherLikeDaughter, 1);
		}
    }

    /// <summary>
    /// Switches between the unlock animation, with the canvas alpha at 0, and the normal view.
    /// </summary>
    private void ShowUnlocks(bool _show)
    {
        _unlockRikiAndKunioAnim.SetActive(_show);
        _fadeOut.gameObject.SetActive(!_show);

        _canvasGroup.alpha = _show ? 0 : 1;
    }

    /// <summary>
    /// Advances the sequence by one state. Without extras, it always goes to Done and exits.
    /// </summary>
    private void OnStateEnded()
    {
        if (!ShowExtras)
        {
            _state = CreditsState.Done;
            _blockInputTime = 0;
            ExitCredits(0);
            return;
        }

        switch (_state)
        {
            case CreditsState.Scrolling:
                {
                    // Clearing the queue and hiding the items ends the scroll cleanly even when it
                    // is skipped early.
                    _creditsToShow.Clear();

                    foreach (var item in _creditsItems)
                    {
                        item.gameObject.SetActive(false);
                    }

                    RCGAudio.instance.PlayOneShot(_credits.PhoneBuzzEventFMOD, Vector3.zero);

                    // The post-credits animation calls OnStateEnded again when it finishes.
                    var end_to_post_credits = new UnityEvent();
                    end_to_post_credits.AddListener(OnStateEnded);
                    _postCreditsAnim.Begin(end_to_post_credits);

                    _state = CreditsState.PostCredits;
                    _blockInputTime = 0;

                    _skipCanvas.SetActive(false);
                }
                break;
            case CreditsState.PostCredits:
                {
                    // The fade-out calls ShowRewards when it ends, and Rewarding then waits in
                    // Update.
                    var end_to_show_rewards = new UnityEvent();
                    end_to_show_rewards.AddListener(ShowRewards);
					if (GlobalSettings.instance.SinglePlayer == false)
					{
						AchievementTracker.Instance.SetAchievementPercentComplete (AchievementTracker.AchievementList.Dontmesswithus, 1);
					}
					if (GlobalSettings.instance.GameDifficulty == GameDifficulties.Hard)
					{
						AchievementTracker.Instance.SetAchievementPercentComplete (AchievementTracker.AchievementList.TAKETHEWORLDON, 1);
					}
					if (GlobalSettings.instance.Player0Character == PlayerCharacters.Kunio || GlobalSettings.instance.Player0Character == PlayerCharacters.Riki || GlobalSettings.instance.Player1Character == PlayerCharacters.Kunio || GlobalSettings.instance.Player1Character == PlayerCharacters.Riki)
					{
						AchievementTracker.Instance.SetAchievementPercentComplete (AchievementTracker.AchievementList.ANewChallenger, 1);
					}
					
                    _fadeOut.Begin(end_to_show_rewards);
                    _state = CreditsState.Rewarding;
                    _blockInputTime = 0;
                }
                break;
            case CreditsState.Rewarding:
                {
                    // When the game has been beaten more than once, the unlock animation is
                    // skipped and the screen exits.
                    if (EventManager.instance.GetHasBeatenGameTimes() > 1)
                    {
                        ExitCredits(0);
                    }
                    else
                    {
                        ShowUnlocks(true);
                        _state = CreditsState.Unlocking;
                    }

                    GameState.CurrentState = GameStates.Paused;
                    _blockInputTime = 0;
                }
                break;
            case CreditsState.Unlocking:
                {
                    _state = CreditsState.Done;
                    _blockInputTime = 0;
                }
                break;
        }
    }

    private void ExitCredits(int _player)
    {
        // Resets the static flag so the next credits run starts without extras.
        ShowExtras = false;
        _skipCanvas.SetActive(false);

        SceneLoader.instance.SetActiveRCGScene("MainMenu");
        SceneLoader.instance.LoadActiveScene();
    }

    /// <summary>
    /// Hook for the skip button: it advances like a press, but without the 2-second input block.
    /// </summary>
    public void OnPressSkip()
    {
        OnStateEnded();
    }
}
