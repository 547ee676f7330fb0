using UnityEngine;

	/// @class AreaTrigger
	/// @brief Triggers EventAction
	///
	/// Triggers EventAction from the gameState in an given Area
	public class AreaTrigger : CollisionBehavior, ICollisionBehaviour
		{
		//set what the triggers should react on
		public bool _reactOnPlayer = true;
		public bool _reactOnEnemies;
		
		//camera controller fail safe
		public bool _onlyCamController;
		
		//controls if this trigger is to be reset on fixedupdate
		public bool _doesReset = true;
		
		//controls internal state reset
		private bool _isActive;
		
		public bool _coopTeleport;
		
		//state tracking
		private bool _status;
		
		//what Events should be triggered dependant on ActivationStates
		public EventAction.EventActionType _onEnter = EventAction.EventActionType.Activate;
		public EventAction.EventActionType _onExit = EventAction.EventActionType.Deactivate;

		public override void Start() {
			base.Start();
			_isActive = _status = false;	
			RegisterListner(this as ICollisionBehaviour);
			_categoryFlag = Category.none;
		}
		public override void Update() {
			base.Update();
			
			//send events in one state
			if(_isActive != _status)
			{
				_status = _isActive;
				//fake an action for an event
				EventAction ea = new EventAction(_isActive?_onEnter:_onExit);
				ea.parent = gameObject;
				SendMessage("TriggerEventConnections", ea);
			}
			if (EditorInterface.Get._layerGameplay) 
			{
			}	
		}	
		/// reset on fixedUpdate
		public void FixedUpdate() {
			// OnTouch has to set _isActive again every physics step. When it stops, Update sees
			// the change and sends _onExit.
			if(_doesReset) {
				_isActive = false;	
			}
		}

		//reset internal state manually
		public void ManualReset() {
			_isActive = false;
		}
		
		//eventAction
		public void OnActivateEvent(EventAction ea) {
			SendMessage("TriggerEventConnections", ea);
		}	
		
		//gizmos
		private void OnDrawGizmos()
		{
			if (EditorInterface.Get._layerGameplay)
			{
				if (!Application.isPlaying) {
			    	Gizmos.DrawIcon(this.transform.position,"generic.png");
				}
			}
		}	
		
		/// @brief Returns the CollisionType
		public new CollisionBehavior.Type _type { get { return CollisionBehavior.Type.noType; }}
		
		/// @brief Entry method for Collisions
		/// @param icb the collided GameObject with its Behaviour class
		public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
		{
			// Once active in this step, later touches are ignored until the next reset.
			if(_isActive) { return; }
			//if there is a player && !onlyOnCollisionExit
			if(_reactOnPlayer && icb as PlayerBase && args._collisionType != CollisionBehavior.CollisionType.exit)
			{
					// only go there is this is the cam controller
				if (_onlyCamController) {
					if (icb as PlayerBase != MM.Get._playerManager.GetCameraController()) {
						return;
					}
				}
				_isActive = true;
				//coop teleport
				if(_coopTeleport && MM.Get._gameManager.IsCoop()) {
					PlayerManager pMgr = MM.Get._playerManager;
					int otherPlayerNum;
					// Assumes exactly two players, numbered 0 and 1.
					if((icb as PlayerBase)._playerNum == 0) {
						otherPlayerNum = 1;
					}
					else {
						otherPlayerNum = 0;
					}
					pMgr.TeleportPlayerToOther(otherPlayerNum);
				}
			}
			if(_reactOnEnemies && icb as EnemyBase && args._collisionType != CollisionBehavior.CollisionType.exit) {
				_isActive = true;
			}
		}										
	}
