/*
 * The shared base for entities. It tracks movement per fixed step, attaches to platforms that
 * report touches from below, and offers animation helpers. Those helpers can queue a one-shot
 * "redirect" that crossfades to a follow-up clip when the current clip nears its end or passes a
 * set time. A pending redirect only fires when updateAnimRedirects runs, and CrossFadeAnim or
 * PlayAnim can cancel it. Every animation call does nothing while _doesAnimate is false. The
 * nested AngledAnimationGroup mixes up, flat and down variants under the weight of one control
 * clip.
 */
using UnityEngine;
using System;
using S = AnimSignature;

public class EntityBase : PidBehaviour, ICollisionBehaviour, IDamageable {
	/// <summary>
	/// A pending switch from current to next. When time is 0, it switches near the end of current;
	/// otherwise it switches once current's time passes time. It then sets next's time to
	/// timeoffset, and enable marks it as pending.
	/// </summary>
	public struct AnimRedirect {
		public string current;
		public string next;
		public float blend;
		public bool enable;
		public float time;
		public float timeoffset;
		
		public AnimRedirect(string c, string n, float b, float t, float offset) {
			current = c;
			next = n;
			blend = b;
			enable = true;
			time = t;
			timeoffset = offset;
		}
	}
	[HideInInspector]
	public AnimRedirect _redirect;
	[HideInInspector]
	public new Animation _animation;
	
	public virtual void FixedUpdate() {
		// Movement is computed before the pause check, so it stays current even while paused.
		_movement = _position - _lastPosition;
		
		_lastPosition = _position;
		
		if (PidTimer._isPaused) {
			return;
		}
		
		// This is cleared on every unpaused step, and OnTouch sets it again, so an attachment only
		// lasts while touches keep being reported.
		_attachablePlatform = null;
	}
	
	public void setAnimRedirect(string first, string next, float blend) {
		if (!_doesAnimate) { return; }
		
		_redirect = new AnimRedirect(first, next, blend, 0, 0);
	}
	
	public virtual void updateAnimRedirects() {
		if (!_doesAnimate) { return; }
		
		if(_redirect.enable) {
			if(_redirect.time == 0) {
				// The redirect fires once current is within blend seconds of its end, or if
				// current has already stopped playing.
				if(_animation[_redirect.current].time >= _animation[_redirect.current].length - _redirect.blend || !_animation[_redirect.current].enabled) {
					// The blend length is the time left in current, capped at next's length minus
					// 1/30 s. Example: current is 1.0 s long at time 0.8, and next is 0.5 s long,
					// so the blend is min(0.2, 0.467) = 0.2.
					float blend = Mathf.Min(_animation[_redirect.current].length - _animation[_redirect.current].time, _animation[_redirect.next].length - 1f/30f);
					_animation.CrossFade(_redirect.next, blend);
					_animation[_redirect.next].time = _redirect.timeoffset;
					
					_redirect.enable = false;
				}
			} else if (_animation[_redirect.current].time > _redirect.time || !_animation[_redirect.current].enabled) {
				_animation.CrossFade(_redirect.next, _redirect.blend);
				_redirect.enable = false;
				_animation[_redirect.next].time = _redirect.timeoffset;
			}
		}
	}
	
	public void blendInAnimPlusRedirect(string first, string next, float blend1 = 0.1f, float blend2 = 0.1f) {
		if (!_doesAnimate) { return; }
		
		// A time of 0 selects switch-at-end mode, and the offset of 0 starts next at its
		// beginning.
		blendInAnimPlusRedirect(first, next, blend1, 0, blend2, 0);
	}
	
	public void blendInAnimPlusRedirect(string first, string next, float blend1, float time, float blend2) {
		if (!_doesAnimate) { return; }
		
		blendInAnimPlusRedirect(first, next, blend1, time, blend2, 0);
	}
	
	public void blendInAnimPlusRedirect(string first, string next, float blend1, float time, float blend2, float timeOffest) {
		if (!_doesAnimate) { return; }
		
		_animation.CrossFade(first, blend1);
		_redirect = new AnimRedirect(first, next, blend2, time, timeOffest);
	}
	
	public void CrossFadeAnim(string anim) {
		if (!_doesAnimate) { return; }
		
		CrossFadeAnim(anim, .3f, 0);
	}
	
	public void CrossFadeAnim(string anim, float blend) {
		if (!_doesAnimate) { return; }
		
		CrossFadeAnim(anim, blend, 0);
	}
	
	public void CrossFadeAnim(string anim, float blend, float timeOffset) {
		if (!_doesAnimate) { return; }
		
		_animation.CrossFade(anim, blend);
		_animation[anim].time = timeOffset;
		
		// A pending redirect targeting the same layer is cancelled; otherwise it would later
		// crossfade over the clip just requested.
		if(_redirect.enable && _animation[_redirect.next].layer == _animation[anim].layer) {
			_redirect.enable = false;
		}
	}
	
	public void PlayAnim(string anim) {
		if (!_doesAnimate) { return; }
		
		PlayAnim(anim, 0);
	}
	
	public void PlayAnim(string anim, float timeOffset) {
		if (!_doesAnimate) { return; }
		
		_animation.Play(anim);
		_animation[anim].time = timeOffset;
		// Unlike CrossFadeAnim, this cancels any pending redirect whatever its layer.
		_redirect.enable = false;
	}
	
	public virtual CollisionBehavior.Type _type {
		get { return CollisionBehavior.Type.noType; }
	}
	
	//	Below are all of the shared collision handling methods for all entities derived from EntityBase. If needed, it can be overridden in the derived classes.
	
	public IAttachablePlatform _attachablePlatform = null;
	
	protected bool _doesAnimate = true;
	
	Vector3 _lastPosition;
	Vector3 _movement = Vector3.zero;
	
	public bool _doesAttach = true;
	
	public virtual void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
		if(!_doesAttach) return;
		
		IAttachablePlatform iap = icb as IAttachablePlatform;
		
		// It only attaches to a platform on a non-exit touch with contact points, and only when
		// the other side accepts the attach category.
		if(iap != null && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.attach) && args._collisionType != CollisionBehavior.CollisionType.exit && args._collision != null && args._collision.contacts.Length > 0) {
			// The dot product is 1 when the contact normal points straight up; it must reach the
			// platform's own limit to count as standing on it.
			float dot =  Vector3.Dot(args._collision.contacts[0].normal, Vector3.up);
			
			if(dot >= iap.GetDotLimit()) {
				// While rising relative to the last step, it never attaches to a MovableObject.
				if(iap is MovableObject && _movement.y > 0) {
					return;
				}
				
				_attachablePlatform = iap;
			}
		}
	}
	
	public virtual void TakeDamage(Damage damage) {}
	
	
	/// <summary>
	/// Adds a copy of the template clip as a control clip on layer 0. The control clip's weight
	/// scales three layer-1 clips, which are mixed by the up, flat and down factors passed to
	/// SetWeight.
	/// </summary>
	public class AngledAnimationGroup {
		float _weight = 0;
		string _controlAnim;
		string _upAnim;
		string _flatAnim;
		string _downAnim;
		Animation _anim;
		bool _sync;
		
		public AngledAnimationGroup(string controlAnim, string upAnim, string flatAnim, string downAnim, Animation anim, bool sync, string template) {
			_anim = anim;
			
			_controlAnim = controlAnim;
			_upAnim = upAnim;
			_flatAnim = flatAnim;
			_downAnim = downAnim;
			
			_weight = 0;
			
			_sync = sync;
			
			// The control clip is a copy of template stored under controlAnim. The up, flat and
			// down clips must already exist on the Animation.
			_anim.AddClip(_anim.GetClip(template), controlAnim);
			
			_anim[_controlAnim].layer = 0;
			_anim[_upAnim].layer = 1;
			_anim[_downAnim].layer = 1;
			_anim[_flatAnim].layer = 1;
		}
		
		public void SetWeight(float up, float flat, float down) {
			float targetWeight = _anim[_controlAnim].weight;
			
			// _weight holds the control weight from the previous call, so these branches run only
			// when the control weight crosses zero.
			if(targetWeight <= 0 && _weight > 0) {
				_anim[_upAnim].enabled = false;
				_anim[_flatAnim].enabled = false;
				_anim[_downAnim].enabled = false;
				
				_anim[_upAnim].weight = 0;
				_anim[_flatAnim].weight = 0;
				_anim[_downAnim].weight = 0;
			}
			
			if(targetWeight > 0) {
				if(_weight <= 0) {
					_anim[_upAnim].enabled = true;
					_anim[_flatAnim].enabled = true;
					_anim[_downAnim].enabled = true;
					
					_anim[_upAnim].weight = 0;
					_anim[_flatAnim].weight = 0;
					_anim[_downAnim].weight = 0;
				}
				
				// Example: a control weight of 0.5 with factors up 0.4, flat 0.6 and down 0 blends
				// flat to 0.3, up to 0.2 and down to 0.
				_anim.Blend(_flatAnim, targetWeight * flat, 0);
				_anim.Blend(_upAnim, targetWeight * up, 0);
				_anim.Blend(_downAnim, targetWeight * down, 0);
				
				// With sync on, the variants stay at the control clip's time, so they play in
				// step.
				if(_sync) {
					_anim[_upAnim].time = _anim[_controlAnim].time;
					_anim[_flatAnim].time = _anim[_controlAnim].time;
					_anim[_downAnim].time = _anim[_controlAnim].time;
				}
			}
			
			_weight = targetWeight;
		}
	}
}
