/*
 * Stacks chat-style message bubbles under this transform. Each new message is instantiated from
 * the left or right prefab as the first child, and the current positions of all children are
 * recorded. Update then eases every older bubble upward, relative to the bubble below it, over
 * _messageMoveTime in unscaled time. While a portrait dialog runs, the subscribed events stop new
 * messages and clear the visible ones; messages that arrive meanwhile are queued and spawned once
 * receiving resumes. Bubbles that reach _messageYPositionMax are told to clear themselves, and
 * destroyed children are dropped from the tracked lists.
 */
using VALLARIA;
using System.Collections.Generic;
using UnityEngine;

#region TextMessageParent
public class UI_TextMessageManager : Singleton<UI_TextMessageManager> {
    [SerializeField] private UI_PortraitDialogSystem _portraitSystem = null;

    [SerializeField] private float _messageStartYPosition;
    /// <summary>
    /// This is indexed by a value chosen from _messageHeightOffsets, so it needs at least as many
    /// entries as that array.
    /// </summary>
    [SerializeField] private float[] _messageYPositionOffsets;
    /// <summary>
    /// Height thresholds: a bubble taller than entry j selects spacing j for the bubble above it.
    /// The loop keeps the last threshold exceeded, so with ascending values the largest one that
    /// fits wins.
    /// </summary>
    [SerializeField] private float[] _messageHeightOffsets;
    [SerializeField] private float _messageMoveTime;
    [SerializeField] private AnimationCurve _messageMoveCurve;
    [SerializeField] private float _messageYPositionMax;

    [SerializeField] private GameObject _textMessageLeft;
    [SerializeField] private GameObject _textMessageRight;

    /// <summary>
    /// Carries the chosen spacing from one child to the next within a single animation pass, and is
    /// reset to 0 on each spawn.
    /// </summary>
    private int _yPositionOffsetIndexPrevious;

    private float _messageMoveTimer;

    private bool _canReceiveMessages = true;
    private bool _wasQueueingMessages = false;

    /// <summary>
    /// This list and _childTransformStartPositions are parallel: entry i of each belongs to the
    /// same child, in sibling order, so any removal must use the same index in both.
    /// </summary>
    private List<RectTransform> _childTransforms = new List<RectTransform>();
    private List<Vector3> _childTransformStartPositions = new List<Vector3>();
    private List<TextMessage> _textMessageQueue = new List<TextMessage>();

    public void EnableReceiveMessages() { _canReceiveMessages = true; }
    public void DisableReceiveMessages() { _canReceiveMessages = false; }
    public void ClearAllMessages() {
        for (int i = 0; i < _childTransforms.Count; i++) {
            _childTransforms[i].GetComponent<UI_TextMessage>().ForceClearMessage();
        }
    }
    public void SpawnTextMessage(TextMessage _message) {
        if (!_canReceiveMessages) {
            // Update spawns queued messages in arrival order once receiving is enabled again.
            _textMessageQueue.Add(_message);
            return;
        }
        GameObject textMessageTemp = Instantiate(_message.Left ? _textMessageLeft : _textMessageRight, transform);
        // Making the new bubble the first sibling gives it index 0, which is the anchor every
        // older bubble is placed against.
        textMessageTemp.transform.SetAsFirstSibling();
        textMessageTemp.GetComponent<UI_TextMessage>().Init(_message.Character, _message.Message);
        // The lists are rebuilt from the whole hierarchy, so each start position is where that
        // bubble stands at this moment and the move restarts from there.
        _childTransforms = new List<RectTransform>();
        _childTransformStartPositions = new List<Vector3>();
        for (int i = 0; i < transform.childCount; i++) {
            _childTransforms.Add(transform.GetChild(i).GetComponent<RectTransform>());
            _childTransformStartPositions.Add(_childTransforms[_childTransforms.Count - 1].anchoredPosition);
        }
        _messageMoveTimer = 0.0f;
        _yPositionOffsetIndexPrevious = 0;
    }
    private void HandleTextMessageAnimations() {
        if(_childTransforms == null) {
            _childTransforms = new List<RectTransform>();
            _childTransformStartPositions = new List<Vector3>();
            for (int i = 0; i < transform.childCount; i++) {
                _childTransforms.Add(transform.GetChild(i).GetComponent<RectTransform>());
                _childTransformStartPositions.Add(_childTransforms[i].anchoredPosition);
            }
        }
        // Clamped so that time stays within 0..1; for example, a _messageMoveTime of 0.25 with 0.1
        // s elapsed gives 0.4 before the curve is applied. Unscaled time keeps bubbles moving
        // while the game is paused.
        _messageMoveTimer = Mathf.Min(_messageMoveTimer + Time.unscaledDeltaTime, _messageMoveTime);
        float time = _messageMoveTimer / _messageMoveTime;
        float progress = _messageMoveCurve.Evaluate(time);
        for (int i = 0; i < _childTransforms.Count; i++) {
            if (_childTransforms[i] == null) {
                // Destroyed bubbles compare equal to null in Unity; they are removed from both
                // lists, and i steps back so the next child is not skipped.
                _childTransforms.RemoveAt(i);
                if (i < _childTransformStartPositions.Count)
                    _childTransformStartPositions.RemoveAt(i);
                i--;
                continue;
            }
            if(i == 0) {
                // The newest bubble is pinned to a fixed anchored position instead of being
                // animated.
                _childTransforms[i].anchoredPosition = new Vector2(280.5f, 0.0f);
            } else {
                Vector3 target = _childTransformStartPositions[i];
                float yOffset = _messageYPositionOffsets[_yPositionOffsetIndexPrevious];
                // Each older bubble eases from its recorded start y to the current y of the bubble
                // below plus the chosen spacing. Because the pass runs upward from index 0, each
                // target uses the lower bubble's position after it has already moved this frame.
                target.y = Mathf.Lerp(_childTransformStartPositions[i].y, _childTransforms[i-1].anchoredPosition.y + yOffset, progress);
                _childTransforms[i].anchoredPosition = target;
            }
            if(_childTransforms[i].anchoredPosition.y >= _messageYPositionMax) {
                // This is called on every frame that the bubble stays at or above the limit.
                _childTransforms[i].GetComponent<UI_TextMessage>().ForceClearMessage();
            }
            for (int j = 0; j < _messageHeightOffsets.Length; j++) {
                // This runs after the current bubble has been placed, so the chosen index affects
                // the next bubble up, not this one.
                if (_childTransforms[i].sizeDelta.y > _messageHeightOffsets[j])
                    _yPositionOffsetIndexPrevious = j;
            }
        }
    }
    private void Update() {
        if (_canReceiveMessages) {
            if(_wasQueueingMessages) {
                // Receiving is enabled at this point, so SpawnTextMessage creates each message
                // instead of re-queueing it; the queue is cleared only after the loop.
                for (int i = 0; i < _textMessageQueue.Count; i++) {
                    SpawnTextMessage(_textMessageQueue[i]);
                }
                _textMessageQueue.Clear();
            }
            HandleTextMessageAnimations();
        } else {
            _wasQueueingMessages = true;
        }
    }

    public void SpawnTheGoi() {
        // Sizes 0, 1 and 2 pick the short, medium and long sample text in TextMessage.
        SpawnTextMessage(new TextMessage(0));
    }
    public void SpawnTheMediumGoi() {
        SpawnTextMessage(new TextMessage(1));
    }
    public void SpawnTheBigGoi() {
        SpawnTextMessage(new TextMessage(2));
    }

    private void Start() {
        // Both handlers run on dialog start, disabling first and then clearing the visible
        // bubbles, so anything sent during the dialog goes to the queue.
        _portraitSystem.OnPortraitsStarted += DisableReceiveMessages;
        _portraitSystem.OnPortraitsStarted += ClearAllMessages;
        _portraitSystem.OnPortraitsEnded += EnableReceiveMessages;
    }
    private void OnDestroy() {
        _portraitSystem.OnPortraitsStarted -= DisableReceiveMessages;
        _portraitSystem.OnPortraitsStarted -= ClearAllMessages;
        _portraitSystem.OnPortraitsEnded -= EnableReceiveMessages;
    }

    #region TextMessageNested
    [System.Serializable]
    public class TextMessage {
        public string Character;
        public string Message;
        public bool Left;
        public TextMessage() {
            Character = "null, but it's okay";
            Message = "null";
            Left = true;
        }
        /// <summary>
        /// A size outside 0–2 leaves Message unassigned, so it stays null.
        /// </summary>
        public TextMessage(int _size) {
            Character = "null";
            Left = true;
            switch (_size) {
                case 0:
                    Message = "Standard Message";
                    break;
                case 1:
                    Message = "Standard Medium sized message";
                    break;
                case 2:
                    Message = "Standard Large sized message Standard Large sized message";
                    break;
            }
        }
        public TextMessage(string _char, string _message, bool _left) {
            Character = _char;
            Message = _message;
            Left = _left;
        }
    }
    #endregion

    #region TESTAnimationFunctions
    [NaughtyAttributes.Button("Do the anim")]
    private void DoTheAnim() {
        // Restarts the move timer but keeps the previously recorded start positions, then plays
        // the start animation on child 0, the newest bubble.
        _messageMoveTimer = 0.0f;
        _childTransforms = new List<RectTransform>();
        for (int i = 0; i < transform.childCount; i++) {
            _childTransforms.Add(transform.GetChild(i).GetComponent<RectTransform>());
        }
        _childTransforms[0].GetComponent<UI_TextMessage>().DoStartAnim();
    }
    #endregion
}
#endregion
