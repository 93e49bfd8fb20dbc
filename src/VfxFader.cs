/*
 * Fades the start-color alpha of all child particle systems from 1 toward 0 each frame; on disable
 * it restores full alpha and removes itself.
 */
using UnityEngine;
using quaveLia;

public class VfxFader : MonoBehaviour 
{
	ParticleSystem[] allParticleSystem;

	public VfxObject _myVFX;

	VfxObject _myObject;
	float _speed = 1f;
	float _CurrentAlpha = 1.0f;

	void Start () 
	{
		allParticleSystem = GetComponentsInChildren<ParticleSystem>();
	}

	void StartFade (float fFadeTime, VfxObject myObject)
	{ 
		// For example, fFadeTime 2 gives speed 0.5, so Update lowers alpha by 0.5 per second until
		// it is clamped at 0.
		_speed = 1.0f/fFadeTime;
		_CurrentAlpha = 1.0f;
		_myObject = myObject;
		
	}

	void Update () 
	{
		_CurrentAlpha -= Time.deltaTime * _speed;
		if (_CurrentAlpha < 0.0f)
		{
			_CurrentAlpha = 0.0f;
		}
		
		SetColors(_CurrentAlpha);
	}

	void OnDisable()
	{
		SetColors(1.0f);
		
		// Destroys only this component, not its GameObject.
		Destroy(this);
	}

	void SetColors(float alpha)
	{
		for(int i = 0; i < allParticleSystem.Length; i++)
		{
			Color c = allParticleSystem[i].main.startColor.color;
			// main is a struct handle, but setting startColor through it still writes to the
			// particle system.
			var main = allParticleSystem[i].main;
			c.a = alpha;
			main.startColor = c;
		}
	}
}
