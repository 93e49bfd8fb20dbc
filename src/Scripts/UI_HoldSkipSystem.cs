using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UI_HoldSkipSystem : MonoBehaviour
{
    [SerializeField] private UnityEvent m_OnSkipEvent;
    [SerializeField] private AnimationCurve m_SkipBobbingCurve;
    [SerializeField] private Image m_SkipFillImage;
    [SerializeField] private float m_SkipHoldEndTime;
    [SerializeField] private bool m_DestroyOnSkip;
    [SerializeField] private bool m_IgnoreTimeScale;

    private Animator m_SkipAnimator;
    private GlobalInput.Buttons m_HeldButtonID;
    private float m_CurrentHoldTime;
    private bool m_IsSkipComplete;

    private bool IsNoButtonPressed { get { return m_HeldButtonID == NoButtonPressedShorthand; } }
    private GlobalInput.Buttons NoButtonPressedShorthand { get { return (GlobalInput.Buttons)(-1); } }

    public void ResetHoldTime() { m_CurrentHoldTime = 0; }

    private GlobalInput.Buttons GetFaceButtonDown()
    {
        // Will return the appropriate button based on what they are pressing.
        if (Singleton<GlobalInput>.instance.ButtonDown(GlobalInput.Buttons.A, GlobalInput.ControllerId.Any))
            return GlobalInput.Buttons.A;
        if (Singleton<GlobalInput>.instance.ButtonDown(GlobalInput.Buttons.B, GlobalInput.ControllerId.Any))
            return GlobalInput.Buttons.B;
        if (Singleton<GlobalInput>.instance.ButtonDown(GlobalInput.Buttons.X, GlobalInput.ControllerId.Any))
            return GlobalInput.Buttons.X;
        if (Singleton<GlobalInput>.instance.ButtonDown(GlobalInput.Buttons.Y, GlobalInput.ControllerId.Any))
            return GlobalInput.Buttons.Y;
        return NoButtonPressedShorthand;
    }

    private GlobalInput.Buttons GetFaceButtonUp()
    {
        // Will return the appropriate button based on what they are pressing.
        if (Singleton<GlobalInput>.instance.ButtonUp(GlobalInput.Buttons.A, GlobalInput.ControllerId.Any))
            return GlobalInput.Buttons.A;
        if (Singleton<GlobalInput>.instance.ButtonUp(GlobalInput.Buttons.B, GlobalInput.ControllerId.Any))
            return GlobalInput.Buttons.B;
        if (Singleton<GlobalInput>.instance.ButtonUp(GlobalInput.Buttons.X, GlobalInput.ControllerId.Any))
            return GlobalInput.Buttons.X;
        if (Singleton<GlobalInput>.instance.ButtonUp(GlobalInput.Buttons.Y, GlobalInput.ControllerId.Any))
            return GlobalInput.Buttons.Y;
        return NoButtonPressedShorthand;
    }

    private GlobalInput.Buttons GetFaceButtonHeld()
    {
        // Added in the Down check because we can't allow for continuous confirms...
        // If we only check for if buttons are held, we can't really use this script for non-confirm functionality
        // So I added in the Down check to circumvent this and make it accept a single press on down.
        if (Singleton<GlobalInput>.instance.ButtonHeld(GlobalInput.Buttons.A, GlobalInput.ControllerId.Any) ||
            Singleton<GlobalInput>.instance.ButtonDown(GlobalInput.Buttons.A, GlobalInput.ControllerId.Any))
            return GlobalInput.Buttons.A;
        if (Singleton<GlobalInput>.instance.ButtonHeld(GlobalInput.Buttons.B, GlobalInput.ControllerId.Any) ||
            Singleton<GlobalInput>.instance.ButtonDown(GlobalInput.Buttons.B, GlobalInput.ControllerId.Any))
            return GlobalInput.Buttons.B;
        if (Singleton<GlobalInput>.instance.ButtonHeld(GlobalInput.Buttons.X, GlobalInput.ControllerId.Any) ||
            Singleton<GlobalInput>.instance.ButtonDown(GlobalInput.Buttons.X, GlobalInput.ControllerId.Any))
            return GlobalInput.Buttons.X;
        if (Singleton<GlobalInput>.instance.ButtonHeld(GlobalInput.Buttons.Y, GlobalInput.ControllerId.Any) ||
            Singleton<GlobalInput>.instance.ButtonDown(GlobalInput.Buttons.Y, GlobalInput.ControllerId.Any))
            return GlobalInput.Buttons.Y;
        return NoButtonPressedShorthand;
    }

    private void ActivateSkipEvent()
    {
        if (m_IsSkipComplete)
        {
            m_OnSkipEvent.Invoke();
            if (m_DestroyOnSkip)
                Destroy(transform.parent.gameObject);
            else
                ResetKeyValues();
        }
    }

    private void ResetKeyValues()
    {
        m_IsSkipComplete = false;
        m_HeldButtonID = NoButtonPressedShorthand;
        m_CurrentHoldTime = 0;
    }

    private void OnEnable()
    {
        ResetHoldTime();
    }

    void Awake()
    {
        ResetKeyValues();
        m_SkipAnimator = GetComponent<Animator>();
    }

    void Update()
    {
        if (m_IsSkipComplete) { m_SkipFillImage.fillAmount = 0;  return; }
        // Sets the held button ID to something if no button ID has been assigned yet
        if (IsNoButtonPressed)
            m_HeldButtonID = GetFaceButtonDown();
        // Checks if the user has let go of the button they were holding to start the increase
        else if (m_HeldButtonID == GetFaceButtonUp())
            m_HeldButtonID = GetFaceButtonHeld(); // Assigns a face button ID for current state that user is holding
        if (GetFaceButtonHeld() == NoButtonPressedShorthand) // If during a continuous speed-up,
            // they let go of the currently assigned button ID by pressing another button...
            m_HeldButtonID = NoButtonPressedShorthand; // This ensures that if it transitions to another action, we are back at square 1.

        if (!m_IgnoreTimeScale)
            m_CurrentHoldTime = IsNoButtonPressed ? m_CurrentHoldTime - Time.deltaTime : m_CurrentHoldTime + Time.deltaTime;
        else
            m_CurrentHoldTime = IsNoButtonPressed ? m_CurrentHoldTime - Time.unscaledDeltaTime : m_CurrentHoldTime + Time.unscaledDeltaTime;

        m_CurrentHoldTime = Mathf.Clamp(m_CurrentHoldTime, 0, m_SkipHoldEndTime);
        m_SkipAnimator.SetBool("IsActive", m_CurrentHoldTime > 0 && m_CurrentHoldTime < m_SkipHoldEndTime);
        m_SkipFillImage.fillAmount = m_CurrentHoldTime / m_SkipHoldEndTime;
        m_IsSkipComplete = m_CurrentHoldTime == m_SkipHoldEndTime;
    }
}
