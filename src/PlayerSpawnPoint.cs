/*
 * Provides two spawn positions taken from its two children and a facing flag. It stays available
 * only until a chosen event has fired. The scene view draws markers at both children.
 */
using UnityEngine;

public class PlayerSpawnPoint : MonoBehaviour
{
    [SerializeField][Tooltip("If this event has been fired this spawn is no longer available.")]
    private RCG_Event m_unavailableIfFiredEvent = null;
    Vector3[] m_spawnPoints = new Vector3[2];

    [SerializeField]
    private bool m_faceRight = true;
    public bool FaceRight { get { return m_faceRight; } }
    public Vector3[] Points { get { return m_spawnPoints; } }

    private void Awake() {
		if( transform.childCount != 2 ) 
			Debug.LogError( "[PlayerSpawnPoint::Awake] - Failure to find two children for spawn placement!" );

		// Positions are copied once here, so moving the children later does not change Points.
		m_spawnPoints = new Vector3[2];
		for( int i = 0; i < transform.childCount; i++ ) {
			m_spawnPoints[ i ] = transform.GetChild( i ).position;
		}
	}
	public virtual bool IsAvailable()
	{
		// Available when no event is set or when EventManager reports no call of that event yet.
		return m_unavailableIfFiredEvent == null || EventManager.instance.GetEventCalled( m_unavailableIfFiredEvent ) == null;
	}

	protected virtual void OnDrawGizmos()
	{
		if( transform.childCount != 2 )
			return;

		Gizmos.color = Color.red;
		for( int i = 0; i < transform.childCount; i++ ) {
			Vector3 spawnPoint = transform.GetChild( i ).position;
			Gizmos.DrawWireSphere( spawnPoint, 0.75f );
			Gizmos.DrawWireCube( spawnPoint, Vector3.one * 0.5f );
		}

		Gizmos.color = Color.white;
	}


}
