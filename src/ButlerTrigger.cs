/*
 * A trigger volume for the butler fight. It listens on its CollisionBehavior, whose category Start
 * sets to attach. It can push entering players up and to the right, kill players, or deal 999
 * enemy-touch damage to anything else that takes damage. ForceGravityProof(true) sets the
 * _devourBeam flag, and passing false restores the value read in Start.
 */
using UnityEngine;

public class ButlerTrigger : MonoBehaviour, ICollisionBehaviour
{
	public bool _pushChina;				//Let the second coming in push the chinaBox
	public bool _destroyChina = true;	//Destroy a single piece of china
	
	public bool _killPlayer;
	
	private bool 				_gravityProofInitialSetting;
	private CollisionBehavior	_cb;
	private float				_pushTimestamp;
	
	public void Start()
	{
		_cb = GetComponent<CollisionBehavior>();
		_cb.RegisterListner(this);
		_cb._categoryFlag = CollisionBehavior.Category.attach;
		
		_gravityProofInitialSetting = _cb._devourBeam;
		
		_pushTimestamp = -1;
	}
	
	public void ForceGravityProof(bool b)
	{
		_cb._devourBeam = b ? true : _gravityProofInitialSetting;
	}
	
	#region ICollisionBehaviour Members
	public CollisionBehavior.Type _type
	{
		get
		{
			return CollisionBehavior.Type.noType;
		}
	}
	
	public void OnTouch (ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		if(_pushChina && icb._type == CollisionBehavior.Type.player)
		{
			if(args._collisionType == CollisionBehavior.CollisionType.enter)
			{
				// The timestamp is shared by all players, so the push happens at most once per
				// second, and starting at -1 lets the first entry push.
				if(PidTimer._time - _pushTimestamp > 1)
				{
					_pushTimestamp = PidTimer._time;
					PlayerBase p = ((PlayerBase)icb);
					// Direction (3,1) normalized and scaled by 15 gives a push of about (14.2,
					// 4.7).
					p.Push((Vector3.right * 3 + Vector3.up).normalized * 15);
				}
			}
		}
		
		if(_destroyChina)
		{
			if(icb._type == CollisionBehavior.Type.player)
			{
				if(_killPlayer)
				{
					((icb as PlayerBase)).Die();
				}
			}
			else
			{
				// Other objects are damaged only when the touching collider accepts the damage
				// category.
				if(args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage))
				{
					IDamageable idc = (IDamageable)icb;
					if(idc != null)
					{
						idc.TakeDamage(new Damage(Damage.DamageFlags.EnemyTouch, 999, Vector3.zero));
					}
				}
			}
		}
	}
	#endregion
}
