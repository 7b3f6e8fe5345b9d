// The bat's swing and the levels' moving and hazardous parts: a drag zone and a hazard past the first level's guard; a fan, a lift and the laser's line in the second level.
using System;
using UnityEngine;
using UnityEngine.Events;

public static partial class Scenes
{
	/// <summary>The bat prefab's swing: a long hit box, on only while it swings, that does 3 damage.</summary>
	static void BatSwing(WeaponGroup bat)
	{
		var swing = bat.PrimaryWeapons[0];
		HitBox(swing.gameObject, "Weapon", new Vector3(0f, 1f, 1f), new Vector3(1.2f, 1f, 2f)).enabled = false;
		var off = (UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityAction<bool>), swing.GetComponent<BoxCollider>(), "set_enabled");
		((UnityEvent)Wire.Get(Wire.Get(swing, "m_attacking"), "m_idle")).AddPersistentListener(off, false);
		Wire.Set(Wire.Get(swing, "m_attacking"), "m_damage", 3, "m_attackTime", 0.3f);
	}

	/// <summary>
	/// Off the stage's walks: in the first level, north of the guard, a zone of high drag and
	/// a hazard volume; in the second level, north-east, a fan that turns and a lift that goes up and down, and a line
	/// drawn along the laser to what it hits.
	/// </summary>
	static void Parts(Level level, int i)
	{
		var l = level.transform;
		if (i == 0)
		{
			With<HighDragZone>(Block("DragZone", l, -5.5f, 10.5f, 2f, true, "HighDragZone"));
			With<SimpleHazard>(Block("Hazard", l, 0.5f, 11f, 1f, true)).gameObject.tag = "Hazard";
			return;
		}
		With<Spinner>(Block("Fan", l, 6f, 6f, 1f, false), "m_speed", 90f);
		With<PositionTween>(Block("Lift", l, 6f, 3f, 1f, false), "m_isOffset", true, "m_endPos", new Vector3(0f, 2f, 0f), "m_tweenTime", 2f,
			"m_loopType", LeanTweenType.pingPong);
		// The line starts where the beam does, on the beam's body (a unit long, scaled to the laser's length), and goes off with it.
		var start = Wire.Make<Transform>("LineStart", l.Find("Laser/Beam"));
		start.localPosition = new Vector3(0f, 0f, -0.5f);
		With<LaserLine>(start.gameObject, "m_line", Wire.Make<LineRenderer>("Line", start), "m_laserRaycastMask", (LayerMask)LayerMask.GetMask("Walls"));
	}
}
