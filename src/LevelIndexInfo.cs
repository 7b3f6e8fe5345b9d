/*
 * Holds act, stage and level indices. All three negative means going to stage select.
 */
using System;

[Serializable]
public class LevelIndexInfo
{
	public int act = -1;

	public int stage = -1;

	public int level = -1;

	public bool GoesToStageSelect => act < 0 && stage < 0 && level < 0;
}
