using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Object collision behavior.
/// </summary>
[AddComponentMenu("Collision/CollisionBehavior")]
public class CollisionBehavior : PidBehaviour
{
	#region Enums
	[System.FlagsAttribute]
	public enum Category
	{
		none = 0,
		inner = 1,
		outer = 2,
		damage = 4,
		interact = 8,
		pickup = 16,
		pressure = 32,
		attach = 64,
		/// <summary>
		/// The sum of the six flags above (1+2+4+...+64); new flags must be further powers of two
		/// and added here.
		/// </summary>
		all = 127
	}

	public enum CollisionType
	{
		enter = 0,
		stay,
		exit
	}

	public enum Type
	{
		noType = 0,
		player,
		enemy,
		spikes,
		bullet,
		dynamicPlatform,
		collectable,
		backpackItemPickup,
		gravityGrape,
		beam,
		dispenser,
		movableObject
	}
	#endregion
	#region Delegates

	public delegate bool OnGrapeCollideCallback(GravityGrape gg);
	public delegate bool OnLaserCollideCallback(LaserGrape lg);

	#endregion

	#region Variables
    #region Public Members
    public bool _collideWithGrape;
	public bool _collideWithBeam;
	public bool _devourBeam;
	public bool _debugThis;
	public bool _noSleep;

	public CollisionBehavior.OnGrapeCollideCallback _onGrapeCollideCallback = null;
	public CollisionBehavior.OnLaserCollideCallback _onLaserCollideCallback = null;

	[HideInInspector]
	public Category _categoryFlag;
	#endregion

	#region Protected Members
	protected CollisionArgs _args = new CollisionArgs();
	protected List<ICollisionBehaviour> _interfaces = new List<ICollisionBehaviour>();
	#endregion
	#region Private Members
	private Rigidbody _rigidBody;
	#endregion

	public string _id;
	#region Structs

	public struct CollisionArgs
	{
		public CollisionType _collisionType;
		public UnityEngine.Collision _collision;
		public CollisionBehavior _collisionBehavior;
		public CollisionBehavior _myCollisionBehavior;
	}

	public struct OnTuchArguments
	{
		public CollisionBehavior _cb;
		public UnityEngine.Collision _collision;
		public EntityBase _entity;
		public Vector3 _touchDirection;
		public Vector3 _speed;
	}
	#endregion
	#endregion
	#region Properties
	public ICollisionBehaviour GetListener
	{
		get
		{
			// The first registered listener, or null when none is registered.
			return _interfaces.Count > 0 ? _interfaces[ 0 ] : null;
		}
	}
	#endregion
	#region General
	private void Awake()
	{
		// May be null; Update checks for it.
		this._rigidBody = GetComponent<Rigidbody>();
	}

	/// <summary>
	/// Update.
	/// </summary>
	public override void Update()
	{
		// Waking the body every frame keeps it from sleeping, so Unity keeps sending stay events.
		// This only works with a Rigidbody on this object.
		if( _noSleep && _rigidBody )
		{
			_rigidBody.WakeUp();
		}
	}
	#endregion
	#region Category/CollisionType Methods
	/// <summary>
	/// Accepts the category.
	/// </summary>
	/// <returns><c>true</c>, if category was accepted , <c>false</c> otherwise.</returns>
	/// <param name="cat">The incoming category</param>
	public bool AcceptsCategory( CollisionBehavior.Category cat )
	{
		// Matches if any bit is shared. With flags inner|damage (5), outer (2) gives 0 and is
		// rejected, while damage (4) gives 4 and is accepted. Category none, or an unset flag,
		// never matches.
		if( ( this._categoryFlag & cat ) > 0 )
		{
			return true;
		}

		return false;
	}
	/// <summary>
	/// Accepts the category.
	/// </summary>
	/// <returns><c>true</c>, if category was accepted , <c>false</c> otherwise.</returns>
	/// <param name="cats">The incoming categories</param>
	public bool AcceptsCategory( params CollisionBehavior.Category[] cats )
	{
		foreach( CollisionBehavior.Category cat in cats )
		{
			if( ( this._categoryFlag & cat ) > 0 )
			{
				return true;
			}
		}

		return false;
	}
	#endregion
	#region Methods
	/// <summary>
	/// Gets the collision arguments.
	/// </summary>
	/// <returns>The collision arguments.</returns>
	/// <param name="collisionType">Collision type.</param>
	/// <param name="collision">Collision.</param>
	/// <param name="otherCB">Other Collision Behavior.</param>
	public CollisionArgs GetCollisionArgs(CollisionType collisionType, UnityEngine.Collision collision, CollisionBehavior otherCB)
	{
		// This runs on the other party, so for the receiving listener _collisionBehavior is the
		// other object and _myCollisionBehavior is the one whose listeners get the call.
		return new CollisionArgs()
		{
			_collisionType = collisionType,
			_collision = collision,
			_collisionBehavior = this,
			_myCollisionBehavior = otherCB
		};
	}

	/// <summary>
	/// Registers the listner.
	/// </summary>
	/// <param name="listener">Listener.</param>
	public virtual void RegisterListner(ICollisionBehaviour listener)
	{
		// Null and duplicate listeners are ignored, so a listener is never notified twice per
		// pair.
		if( listener != null && !_interfaces.Contains( listener ) )
		{
			_interfaces.Add( listener );
		}
	}

	/// <summary>
	/// Unregisteres the listner.
	/// </summary>
	/// <param name="listener">Listener.</param>
	public virtual void UnregisterListner(ICollisionBehaviour listener)
	{
		// Removing a listener that is not registered does nothing.
		if (listener != null && _interfaces.Contains(listener))
		{
			_interfaces.Remove(listener);
		}
	}
	/// <summary>
	/// Sets the category flags.
	/// </summary>
	/// <param name="categoryFlags">Category flags.</param>
	public virtual void SetCategoryFlags(Category categoryFlags)
	{
		this._categoryFlag = categoryFlags;
	}

	/// <summary>
	/// Registers the listner.
	/// </summary>
	/// <param name="listener">Listener.</param>
	/// <param name="categoryFlags">Category flags.</param>
	public virtual void RegisterListner(ICollisionBehaviour listener, Category categoryFlags)
	{
		RegisterListner(listener);
		// Replaces the flags instead of adding to them. They are shared by every listener, so the
		// last caller decides the filter.
		SetCategoryFlags(categoryFlags);
	}

	/// <summary>
	/// Raises the collision enter event.
	/// </summary>
	/// <param name="collision">Collision.</param>
	public virtual void OnCollisionEnter( UnityEngine.Collision collision )
	{

		if( _debugThis )
		{
			Debug.Log( "OnCollisionEnter: " + gameObject.name + "-" + gameObject.GetInstanceID()
			           + " " + collision.collider.gameObject.name + "-"
			           + collision.collider.gameObject.GetInstanceID()
			           + "Collision: " + collision.impactForceSum, collision.collider.gameObject );
		}

		CollisionBehavior cb = null;

		// The body is checked first, so a child collider of a compound body reports the
		// CollisionBehavior on the body. The collider's own object is used only when the body has
		// none.
		if( (bool)collision.rigidbody )
		{
			cb = collision.rigidbody.GetComponent<CollisionBehavior>();
		}

		if( !cb )
		{
			cb = collision.collider.GetComponent<CollisionBehavior>();
		}

		if( cb )
		{
			TouchTrigger( cb, CollisionType.enter, collision );
		}
	}

	/// <summary>
	/// Raises the collision stay event.
	/// </summary>
	/// <param name="collision">Collision.</param>
	public virtual void OnCollisionStay( UnityEngine.Collision collision )
	{
		CollisionBehavior cb = null;

		if( (bool)collision.rigidbody )
		{
			cb = collision.rigidbody.GetComponent<CollisionBehavior>();
		}

		if( !cb )
		{
			cb = collision.collider.GetComponent<CollisionBehavior>();
		}

		// Logged after the lookup so the message can show which behaviour was found.
		if( _debugThis )
		{
			Debug.Log( "OnCollisionStay: " + gameObject.name + "-" + gameObject.GetInstanceID()
			           + " " + collision.collider.gameObject.name + "-"
			           + collision.collider.gameObject.GetInstanceID()
			           + " Behaviour: " + (cb != null ? cb.ToString() : "Null"), gameObject );
		}

		if( cb )
		{
			TouchTrigger( cb, CollisionType.stay, collision );
		}
	}

	/// <summary>
	/// Raises the collision exit event.
	/// </summary>
	/// <param name="collision">Collision.</param>
	public virtual void OnCollisionExit( UnityEngine.Collision collision )
	{
		if( _debugThis )
		{
			Debug.Log( "OnCollisionExit: " + gameObject.name + "-" + gameObject.GetInstanceID()
			           + " " + collision.collider.gameObject.name + "-"
			           + collision.collider.gameObject.GetInstanceID(), gameObject );
		}

		CollisionBehavior cb = null;

		if( (bool)collision.rigidbody )
		{
			cb = collision.rigidbody.GetComponent<CollisionBehavior>();
		}

		if( !cb )
		{
			cb = collision.collider.GetComponent<CollisionBehavior>();
		}

		if( cb )
		{
			TouchTrigger( cb, CollisionType.exit, collision );
		}
	}

	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	/// <param name="collider">Collider.</param>
	public virtual void OnTriggerEnter( Collider collider )
	{
		if( _debugThis )
		{
			Debug.Log( "OnTriggerEnter: " + gameObject.name + "-" + gameObject.GetInstanceID()
			           + " " + collider.gameObject.name + "-" + collider.gameObject.GetInstanceID(), gameObject );
		}

		CollisionBehavior cb = collider.GetComponent<CollisionBehavior>();

		if( cb )
		{
			// Trigger contacts have no Collision, so listeners get a null _collision.
			TouchTrigger( cb, CollisionType.enter );
		}
	}

	/// <summary>
	/// Raises the trigger stay event.
	/// </summary>
	/// <param name="collider">Collider.</param>
	public virtual void OnTriggerStay( Collider collider )
	{
		if( _debugThis )
		{
			Debug.Log( "OnTriggerStay: " + gameObject.name + "-" + gameObject.GetInstanceID()
			           + " " + collider.gameObject.name + "-" + collider.gameObject.GetInstanceID(), gameObject );
		}

		CollisionBehavior cb = collider.GetComponent<CollisionBehavior>();

		if( cb )
		{
			TouchTrigger( cb, CollisionType.stay );
		}
	}

	/// <summary>
	/// Raises the trigger exit event.
	/// </summary>
	/// <param name="collider">Collider.</param>
	public virtual void OnTriggerExit( Collider collider )
	{
		if( _debugThis )
		{
			Debug.Log( "OnTriggerExit: " + gameObject.name + "-" + gameObject.GetInstanceID()
			           + " " + collider.gameObject.name + "-" + collider.gameObject.GetInstanceID(), gameObject );
		}

		CollisionBehavior cb = collider.GetComponent<CollisionBehavior>();

		if( cb )
		{
			TouchTrigger( cb, CollisionType.exit );
		}
	}
	/// <summary>
	/// Touchs the trigger.
	/// </summary>
	/// <param name="otherCollisionBehaviour">Other collision behaviour.</param>
	/// <param name="colType">Col type.</param>
	/// <param name="collision">Collision.</param>
	private void TouchTrigger( CollisionBehavior otherCollisionBehaviour,
	                           CollisionType colType, UnityEngine.Collision collision = null )
	{
		// Every listener here gets OnTouch once per listener on the other object. With 2 here and
		// 3 there that is 6 calls; if either list is empty, nothing is sent. The other side
		// informs its own listeners from its own physics callback.
		CollisionArgs args = otherCollisionBehaviour.GetCollisionArgs( colType, collision, this );

		// Listeners must not register or unregister during OnTouch, because changing a List while
		// it is enumerated throws.
		foreach( ICollisionBehaviour i in _interfaces )
		{
			foreach( ICollisionBehaviour otherInterfaces in otherCollisionBehaviour._interfaces )
			{
				i.OnTouch( otherInterfaces, args );
			}
		}
	}
	/// <summary>
	/// Touchs the triggers.
	/// </summary>
	/// <param name="other">Other.</param>
	/// <param name="type">Collision type.</param>
	public void TouchEachother( CollisionBehavior other, CollisionType type )
	{
		// Raises the handlers on both sides, so each side's listeners hear of the contact without
		// a physics event. Each side acts only if the other's collider object carries a
		// CollisionBehavior.
		switch( type )
		{
		case CollisionType.enter:
			OnTriggerEnter( other.collider );
			other.OnTriggerEnter( this.collider );
			break;

		case CollisionType.stay:
			OnTriggerStay( other.collider );
			other.OnTriggerStay( this.collider );
			break;

		case CollisionType.exit:
			OnTriggerExit( other.collider );
			other.OnTriggerExit( this.collider );
			break;
		}
	}

	/// <summary>
	/// Virtual function for the gravity beam to call when attaching.
	/// </summary>
	/// <param name="hit">The RayCastHit that we get on the beam</param>
	/// <param name="devourBeam">If the beam should stop.</param>
	public virtual void OnAttachGravityBeam( RaycastHit hit, out bool devourBeam )
	{
		// By default the field decides if the beam stops; subclasses may override.
		devourBeam = _devourBeam;
	}
	
	/// <summary>
	/// Virtual function for whatever happens
	/// when the object takes damage.
	/// </summary>
	public virtual void TakeDamage()
	{

	}
	#endregion
}
