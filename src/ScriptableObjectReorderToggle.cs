/*
 * Base asset that keeps a regular list and a reorderable copy in step, switching which one is
 * shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScriptableObjectReorderToggle : ScriptableObject
{
	protected bool _showingReorderable;
	protected bool _showingRegular = true;

	protected void ToggleReorderable<T>(ref List<T> _listReg, ref List<T> _listOther)
	{
		// The copy is rebuilt when it is missing or differs in length, so the element-wise copies
		// below stay in range. Elements are assigned, not cloned.
		if(_listOther == null || _listOther.Count != _listReg.Count)
		{
			_listOther = new List<T>();

			for(int i = 0; i < _listReg.Count; i++)
			{
				_listOther.Add(_listReg[i]);
			}
		}

		if(_showingRegular)
		{
			for(int i = 0; i < _listReg.Count; i++)
			{
				_listOther[i] = _listReg[i];
			}

			_showingRegular = false;
			_showingReorderable = true;
		}
		else
		{
			for(int i = 0; i < _listOther.Count; i ++)
			{
				_listReg[i] = _listOther[i];
			}

			_showingRegular = true;
			_showingReorderable = false;
		}
	}
}
