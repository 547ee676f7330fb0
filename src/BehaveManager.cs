/*
 * Decodes the CommonNPCBehaviour JSON resource into a table under the key CommonNPC when a level
 * initializes, then answers lookups by name from that table and logs an error on a miss.
 */
using System.Collections;
using UnityEngine;
public class BehaveManager : TempManager
{
public BehaveManager()
{
}
public override void InternalUpdate(float time, float deltaTime)
{
}
public override void Initialize(string LevelName)
{
LoadCommonNPCBehaviour();
}
public override void OnDestroy()
{
}
void LoadCommonNPCBehaviour()
{
TextAsset ta = (TextAsset)Resources.Load("Config/CommonNPCBehaviour", typeof(TextAsset));
if (!ta)
{
Debug.Log("Unable to load: Config/CommonNPCBehaviour");
return;
}
// Assigning by key replaces any earlier decode if Initialize runs again.
_behaviours["CommonNPC"] = JSON.Decode(ta.bytes);
}
public object GetBehaviour(string name)
{
object ob = JSON.Find(_behaviours, name);
if (ob == null)
{
Debug.LogError("No such behaviour: " + name);
return null;
}
return ob;
}
Hashtable _behaviours = new Hashtable();
}
