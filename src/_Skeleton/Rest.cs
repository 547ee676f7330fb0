// Skeleton of missing classes: replaced by the real classes of this group.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SceneAudio : MonoBehaviour
{
	public void TurnOffSound() { }
	public void TurnOnSound() { }
}

public class SceneAudioSettings : MonoBehaviour
{
	public float GetByCategory(AudioType.Category c) { throw new System.NotImplementedException(); }
	public void SetCategory(AudioType.Category c, float value) { }
	public static void CopySettings(SceneAudioSettings from, SceneAudioSettings to) { }
}

public class Spline : MonoBehaviour
{
	public CatmullRomSpline _Spline;
}

public class QuadraticBezierCurve
{
	public void AddSegment(Vector3 start, Vector3 control, Vector3 end) { }
	public void Evaluate(float t, out Vector3 position, out Vector3 tangent) { throw new System.NotImplementedException(); }
	public float GetLength() { throw new System.NotImplementedException(); }
	public float GetSegmentLength(int index) { throw new System.NotImplementedException(); }
	public void DebugRender(Color color, int steps, bool b, Color color2) { }
}

public class RootMotionCurve : MonoBehaviour
{
	public AnimationCurve _positionX;
	public AnimationCurve _positionY;
}

public class Bomb : EntityBase
{
	public float _gravityMod;
	public Vector3 _speed;
	public bool _explodeOnImpact;
	public bool _explodeOnImpactWithPlayer;
	public BVAABB _aabb;
	public float _time;
	public virtual void Init(Vector3 startPosition, Vector3 speed, float throwDir, bool scaleUpOnStart, bool throwDown) { }
	public void SetScale(float s) { }
	public GameObject Explode(Vector3 position, Quaternion rotation) { throw new System.NotImplementedException(); }
	protected virtual float GetWobbleScale() { throw new System.NotImplementedException(); }
}

public class BombTimed : Bomb
{
}

public class LightBall : MonoBehaviour
{
	public Color _color;
}

public class GourmandDispenser : MonoBehaviour
{
	public Gourmand _gourmand;
	public void Spawn(bool b) { }
	public void RemoveFold(FoldBehavior fb) { }
	public void FoldAll() { }
}

public class GourmandFloor : MonoBehaviour
{
	public void Release() { }
}

public class GourmandFoodCrate : MonoBehaviour, ICollisionBehaviour
{
	public GourmandFoodCrate.Type _foodType;
	public CollisionBehavior.Type _type { get { return CollisionBehavior.Type.noType; } }
	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) { }
	public bool BeingEaten;
	public void Eat(Transform mouth) { }
	public enum Type { Type0, Type1, Type2, Type3 }
}

public class GourmandLaserField : MonoBehaviour
{
	public Gourmand _gourmand;
	public bool Active;
	public void SetRect(GourmandLaserField.LaserRectangle r, float time) { }
	public enum LaserRectangle { NORMAL, WASFED }
}

public class GourmandFunnel : FunnelBase
{
	public void Damage() { }
}

public class SlotWheel : MonoBehaviour
{
	public void ScrollTo(GourmandFoodCrate.Type t, float delay) { }
}

public class KenSpotlight : MonoBehaviour
{
	public void SetToFollow() { }
}

public class BlackHole : MonoBehaviour
{
	public void Begin() { }
}
