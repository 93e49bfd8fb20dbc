/*
 * Contract for an object whose fixed texts can be localized on request and which exposes its
 * GameObject.
 */
using UnityEngine;

public interface ILocalizeable
{
	GameObject GameObject { get; }

	void LocalizeStaticTexts();
}
