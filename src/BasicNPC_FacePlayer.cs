/*
 * Each frame turns an NPC's avatar child to yaw 0 or 180, depending on which side of it along
 * world x the present players stand.
 */
using UnityEngine;

public class BasicNPC_FacePlayer : MonoBehaviour
{
	[SerializeField] private Transform _avatar;

	// Use this for initialization
	private void Start ()
	{
		if (!(bool)_avatar)
		{
			// Falls back to a direct child named Avatar when none is assigned; if neither is
			// found, Update does nothing.
			_avatar = transform.Find("Avatar");
		}
	}
	
	// Update is called once per frame
	private void Update ()
	{
		if ((bool)_avatar)
		{
			var playerOne = PlayerManager.Instance.PlayerOne;
			var playerTwo = PlayerManager.Instance.PlayerTwo;

			// True when the player has a smaller world x than the avatar, and also false when that
			// player is absent.
			bool onRightPlayerOne = playerOne && Vector3.Dot(playerOne.transform.position - _avatar.transform.position, Vector3.right) < 0f;
			bool onRightPlayerTwo = playerTwo && Vector3.Dot(playerTwo.transform.position - _avatar.transform.position, Vector3.right) < 0f;

			if (playerOne && !playerTwo)
			{                
                _avatar.localRotation = Quaternion.Euler(0f, onRightPlayerOne ? 0f : 180f, 0f);
			}
			else if (playerTwo && !playerOne)
			{                
                _avatar.localRotation = Quaternion.Euler(0f, onRightPlayerTwo ? 0f : 180f, 0f);
            }
			else if (playerOne && playerTwo)
			{
				// With the players on opposite sides neither branch runs, so the avatar keeps its
				// previous rotation.
				if (onRightPlayerOne && onRightPlayerTwo)
				{                    
                    _avatar.localRotation = Quaternion.Euler(0f, 0f, 0f);
                }
				else if (!onRightPlayerOne && !onRightPlayerTwo)
				{                    
                    _avatar.localRotation = Quaternion.Euler(0f, 180f, 0f);
                }
			}
            else
            {

            }
		}
	}
}
