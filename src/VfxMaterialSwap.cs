/*
 * Caches the renderer of each listed particle system once in Awake, then lets callers put one
 * material on all of them together.
 */
using System.Collections.Generic;
using UnityEngine;

public class VfxMaterialSwap : MonoBehaviour
{
    #region Serialized Members

    [SerializeField] private List<ParticleSystem> _particleSystems;

    #endregion


    #region Private Members

    /// <summary>
    /// Filled in Awake in the same order as _particleSystems, so systems added to that list later
    /// are never picked up.
    /// </summary>
    private List<ParticleSystemRenderer> _particleSystemRenderers = new List<ParticleSystemRenderer>();

    #endregion


    #region Unity Functions

    private void Awake()
    {
        foreach (var particleSystem in _particleSystems)
        {
            _particleSystemRenderers.Add(particleSystem.GetComponent<ParticleSystemRenderer>());
        }
    }

    #endregion


    #region Public Functions

    /// <summary>
    /// Only reaches renderers cached by Awake, so calling this before Awake has run changes
    /// nothing.
    /// </summary>
    public void SetMaterial(Material material)
    {
        foreach (var particleRenderer in _particleSystemRenderers)
        {
            SetRendererMaterial(particleRenderer, material);
        }
    }

    private void SetRendererMaterial(ParticleSystemRenderer particleSystemRenderer, Material material)
    {
        particleSystemRenderer.material = material;
    }

    #endregion
}
