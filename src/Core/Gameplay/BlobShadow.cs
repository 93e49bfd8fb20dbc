/*
 * Clones the renderer's material once, then writes this object's world position into the copy
 * every frame; the main camera is switched to render depth.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class BlobShadow : MonoBehaviour
{
	private Camera cam;
	private Material mat;

	void Awake()
	{
		try
		{
			cam = Camera.main;
			cam.depthTextureMode = DepthTextureMode.Depth;
		}
		catch(NullReferenceException)
		{
			Debug.Log("BlobShadow requires the camera to be tagged with MainCamera");
		}
	}

	void Update()
	{
		// Start initial render
		if(!mat)
		{
			Renderer rend = GetComponent<Renderer> ();
			// Only this object's renderer uses the copy, so the per-frame position never reaches
			// other objects sharing the original.
			mat = new Material(rend.sharedMaterial);
			rend.sharedMaterial = mat;
		}

		mat.SetVector("_WorldSpaceOrigin", transform.position);
	}
}
