using UnityEngine;
using VALLARIA;

// The trigger that starts its ScreenLock when a player walks into it.
public class ScreenLockDefaultStarter : MonoBehaviour 
{
	[SerializeField] private ScreenLock m_ScreenLock = null;

	void Awake()
	{
		if (m_ScreenLock == null)
		{
			m_ScreenLock = GetComponentInParent<ScreenLock>();
		}
	}

	void OnTriggerEnter(Collider other)
	{
		// Any collider under a Player starts it; repeat entries are ignored by StartScreenLock.
		if (m_ScreenLock != null && other.GetComponentInParent<Player>() != null)
		{
			m_ScreenLock.StartScreenLock();
		}
	}
}
