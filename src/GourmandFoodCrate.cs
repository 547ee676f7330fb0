using UnityEngine;
using System.Collections;

/// <summary>
/// A food crate of the Gourmand boss: a movable crate of one of four foods that the players carry
/// or beam into the boss's mouth. The boss finds it among the listeners of the crate's collision.
/// </summary>
public class GourmandFoodCrate : MonoBehaviour, ICollisionBehaviour
{
	/// <summary>
	/// The four foods; the value indexes the boss's spit materials and the slot wheels' faces.
	/// </summary>
	public enum Type { Type0, Type1, Type2, Type3 }

	public Type _foodType;

	private bool _beingEaten;

	public bool BeingEaten
	{
		get { return _beingEaten; }
	}

	void Start()
	{
		foreach (CollisionBehavior cb in GetComponentsInChildren<CollisionBehavior>())
		{
			cb.RegisterListner(this);
		}
	}

	/// <summary>
	/// The crate stops being movable and flies into the mouth while it folds away, then is gone.
	/// </summary>
	public void Eat(Transform mouth)
	{
		_beingEaten = true;
		GetComponent<MovableObject>().enabled = false;
		StartCoroutine(FlyInto(mouth));
	}

	private IEnumerator FlyInto(Transform mouth)
	{
		FoldBehavior fold = GetComponent<FoldBehavior>();
		fold.Fold();

		Vector3 startPos = transform.position;
		// The flight takes as long as the fold, so the crate is folded away when it reaches the
		// mouth.
		while (fold.GetT() > 0f)
		{
			transform.position = Vector3.Lerp(startPos, mouth.position, 1f - fold.GetT());
			yield return 0;
		}

		Destroy(gameObject);
	}

	#region ICollisionBehaviour Members

	public CollisionBehavior.Type _type
	{
		get { return CollisionBehavior.Type.noType; }
	}

	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
	}

	#endregion
}
