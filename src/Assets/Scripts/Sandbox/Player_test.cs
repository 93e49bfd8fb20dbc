/*
 * Sandbox controller that moves a Rigidbody on the XZ plane from WASD or the input axes and pushes
 * it upward on Space.
 */
using UnityEngine;

public class Player_test : MonoBehaviour {

	Rigidbody	m_body;
	
	void Awake ()
	{
		m_body	= GetComponent <Rigidbody>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		Vector3 l_direction = Vector3.zero;
		Vector2 l_moveDirection = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));

		// Axis values within 0.1 of zero are ignored. D is checked after A and S after W, so
		// pressing both keys of a pair gives 1 for D or -1 for S.
		if (Input.GetKey(KeyCode.A) || l_moveDirection.x < -0.1f)
		{
			l_direction.x = -1.0f;
		}

		if (Input.GetKey(KeyCode.D) || l_moveDirection.x > 0.1f)
		{
			l_direction.x = 1.0f;
		}

		if (Input.GetKey(KeyCode.W) || l_moveDirection.y > 0.1f)
		{
			l_direction.z = 1.0f;
		}

		if (Input.GetKey(KeyCode.S) || l_moveDirection.y < -0.1f)
		{
			l_direction.z = -1.0f;
		}

		// Moves a fixed 0.02 units per axis per frame. W+D together cover about 0.028 units
		// diagonally each frame, and speed changes with frame rate.
		m_body.MovePosition(m_body.position + l_direction * 0.02f);

		if (Input.GetKeyDown(KeyCode.Space))
		{
			// Applies a force of 200 along up in the default force mode.
			m_body.AddForce(Vector3.up * 200);
		}
	}
}
