/*
 * Carries the first player down a slope on a sledge. When the player comes within one unit, input
 * is disabled and the player is drawn onto the sledge over 0.2 s. The sledge then creeps right
 * until it sits on slope-steep ground, accelerates down it, and coasts to a stop where the slope
 * ends, giving input back and disabling itself. gravity() snaps the sledge onto Static ground and
 * starts a tilt toward the ground normal. rotateTo and Update share sourceRot, targetRot and
 * rotateTime to animate that tilt.
 */
using UnityEngine;
using System.Collections.Generic;

public class SledgeScript:PidBehaviour
{
	PlayerBase player;
	bool startSledge = false, inSloap = false;
	float acc = 9.2f, speed = 0, rotateTime = 0;
	Quaternion oldRot = new Quaternion();
	float transitionTime;
	Quaternion sourceRot;
	Quaternion targetRot;
	Vector3 prevPlayerPos;
	
	public void Awake()
	{
		renderer.enabled = false;
	}
	
	public override void Start ()
	{
		oldRot = transform.rotation;
		
		gravity();
	}
	
	bool gravity()
	{
		RaycastHit hit = new RaycastHit();
		
		// The ray starts 2 units above and reaches 4 units, so it finds Static ground within 2
		// units above or below the sledge; the flag is true when ground was hit.
		bool inAir = Physics.Raycast(new Ray(transform.position+Vector3.up*2, Vector3.down), out hit, 4, 1 << LayerMask.NameToLayer("Static"));
		
		if(inAir)
		{
			Quaternion q = new Quaternion(0, 0, 0, 0);
			q.SetFromToRotation(Vector3.up, hit.normal);
			
			
			if(rotateTime <= 0)
			{
				// A tilt already in progress is not restarted. The target is the ground's tilt
				// applied to the rotation captured in Start.
				rotateTo(q*oldRot);
			}
			
			transform.position = hit.point + Vector3.up*0.5f;
			
			// Only ground whose normal has an up component between 0.6 and 0.8 counts as a slope,
			// which is an incline of roughly 37 to 53 degrees.
			if(0.6f< Vector3.Dot(Vector3.up, hit.normal) && Vector3.Dot(Vector3.up, hit.normal) < 0.8f)
			{
				//slope increase movement in x plane
				return true;
			}
		}
		
		
		return false;
	}
	
	void rotateTo(Quaternion q)
	{
		sourceRot = transform.rotation;
		targetRot = q;
		// A nonzero rotateTime marks a tilt in progress; Update clears it when the slerp
		// completes.
		rotateTime = PidTimer._time;
	}
	public override void Update ()
	{
		if(player == null)
		{
			List<PlayerBase> playerList = MM.Get._playerManager.GetPlayers();
			if(playerList.Count > 0)
			{
				player = playerList[0];
			}
			else
			{
				return;
			}
		}
		
		if(rotateTime>0)
		{
			// The factor 30 makes each tilt finish in about 1/30 of a second.
			float dist = Mathf.Clamp((PidTimer._time - rotateTime) * 30, 0, 1);
			transform.rotation = Quaternion.Slerp(sourceRot, targetRot, dist);
			
			if(dist == 1)
			{		
				rotateTime = 0;
			}
		}
		
		if(!startSledge && !inSloap)
		{
			// if player is entering sledge
			if((player.transform.position - transform.position).magnitude < 1)
			{
				// A zero transitionTime means the pull-in has not started yet.
				if(transitionTime == 0)
				{
					transitionTime = PidTimer._time;
					prevPlayerPos = player._aabb._position;
					// disable input
					player.GetInput().SetAllInputDisabled(true);
				}
				// positions player / sledge
				else if(transitionTime > 0)
				{
					// The factor 5 makes the pull-in take 0.2 s, after which sledging starts.
					float t = Mathf.Clamp((PidTimer._time - transitionTime)*5, 0, 1);
					
					player._aabb._position = Vector3.Slerp(prevPlayerPos, transform.position, t);
					player._speed = Vector3.zero;
					
					if(t==1)
					{
						startSledge = true;
					}
				}
				return;
			}
		}
		
		// if player is sledging down the hill.
		if(startSledge && !inSloap )
		{
			if(gravity())
			{
				inSloap = true;
			}
			player._aabb._position = transform.position;
			player._speed = Vector3.zero;
			transform.Translate(Vector3.right*1*PidTimer._deltaTime,Space.Self);
		}
		else if(startSledge && inSloap)
		{
			if(gravity ())
			{
				inSloap = true;
				
				// The sledge accelerates at 9.2 units/s² up to a cap of 30, moving along its local
				// right and down.
				speed = speed + acc*PidTimer._deltaTime;
				
				if(30 < speed)
				{
					speed = 30;
				}
				
				transform.Translate((Vector3.right+Vector3.down)*speed*PidTimer._deltaTime, Space.Self);
				
			}
			else
			{
				// Off the slope it slows by 20 per second, so from the cap of 30 it stops after
				// 1.5 s.
				speed = speed + (-20)*PidTimer._deltaTime;
				if(speed < 0)
				{
					speed = 0;
					startSledge = false;
					inSloap = false;
					enabled = false;
					
					// enable input
					player.GetInput().SetAllInputDisabled(false);
				}
				transform.Translate(Vector3.right*speed*PidTimer._deltaTime,Space.Self);
			}
			player._aabb._position = transform.position;
			player._speed = Vector3.zero;
		}
	}
}
