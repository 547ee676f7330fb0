/*
 * Tests of how the level manager parks templates and switches objects on and off by view. Loading
 * the Landing level parks its outer activation controls as inactive templates under
 * RespawnTemplates and spawns an active copy of each. A reference into a template resolves to the
 * matching part of that copy. The other tests build objects at run time, each with a
 * LevelPartScript and an ActivationControl, and run frames so the control switches them on in view
 * and off out of view. Refs, links, a minimum deactivation time and disabled auto-activation
 * override that rule.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LevelTests
{
	/// <summary>An object placed at x with a script, given an ActivationControl at run time.</summary>
	static ActivationControl Runtime(string name, float x)
	{
		// Parented under the level root so the level manager's activation pass sees it, at (x, 0,
		// 0).
		GameObject go = Assets.Child(MM.Get._levelManager.GetLevelRoot().gameObject, name, new Vector3(x, 0f, 0f));
		go.AddComponent<LevelPartScript>();
		return go.AddComponent<ActivationControl>();
	}

	static bool On(ActivationControl c)
	{
		// Unless _deactivateGameObject is set, the control shows its state through the script's
		// enabled flag, not through the object's active flag.
		return c.GetComponent<LevelPartScript>().enabled;
	}

	[Fact]
	public void LoadingALevelTakesItAndSpawnsTheCopiesOfItsTemplates()
	{
		LevelHelpers.LoadLanding();

		LevelManager levels = MM.Get._levelManager;
		Assert.Equal(LevelHelpers.Landing, levels.CurrentLevel);
		Assert.Equal(LevelHelpers.Landing, levels.GetLevelRoot().GetName());
		Assert.Equal(LevelRoot.Area.Landing, levels.GetLevelRoot()._area);

		// The outer controls are the templates, parked inactive; the Lid goes with its Crate.
		List<LevelManager.SpawnTemplate> templates = levels.GetSpawnTemplates(ActivationControl.SpawnControl.Default);
		// The two are Crate and FarCrate, both looked up by name below.
		Assert.Equal(2, templates.Count);
		GameObject template = LevelHelpers.Template("Crate");
		Assert.False(template.active);
		Assert.Equal("RespawnTemplates", template.transform.parent.name);

		// The copy stands where the template stood, as it was placed.
		GameObject copy = Room.Copy("Crate");
		Assert.NotNull(copy);
		Assert.NotSame(template, copy);
		// The template's control keeps CurrentInstance pointing at its live copy.
		Assert.Same(copy, template.GetComponent<ActivationControl>().CurrentInstance);
		Assert.True(copy.active);
		Assert.True(copy.transform.Find("Sparks").gameObject.active);
		// Children keep their own active flags in the copy, so Hidden stays off.
		Assert.False(copy.transform.Find("Hidden").gameObject.active);
		Assert.NotNull(Room.Copy("FarCrate"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AReferenceInsideATemplateResolvesToTheSameObjectInItsCopy()
	{
		LevelHelpers.LoadLanding();

		GameObject template = LevelHelpers.Template("Crate");
		GameObject copy = Room.Copy("Crate");
		Transform sparks = copy.transform.Find("Sparks");

		// A transform or a component under the template resolves to its counterpart under the
		// copy.
		Assert.Same(sparks, ActivationControl.ResolveReference(template.transform.Find("Sparks")));
		Assert.Same(copy.transform.Find("Lid").GetComponent<ActivationControl>(), ActivationControl.ResolveReference(template.transform.Find("Lid").GetComponent<ActivationControl>()));
		// The array is resolved element by element, in order.
		Assert.Equal(new GameObject[] { copy, sparks.gameObject }, ActivationControl.ResolveReferences(new GameObject[] { template, template.transform.Find("Sparks").gameObject }));

		// Anything outside a template stays as it is; null stays null.
		GameObject root = MM.Get._levelManager.GetLevelRoot().gameObject;
		Assert.Same(root, ActivationControl.ResolveReference(root));
		// A part of the copy is already resolved and comes back unchanged.
		Assert.Same(sparks, ActivationControl.ResolveReference(sparks));
		Assert.Null(ActivationControl.ResolveReference((GameObject)null));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AnObjectOutOfViewIsSwitchedOffAndBackOnInView()
	{
		LevelHelpers.OpenLanding();

		ActivationControl near = Runtime("Near", 0f);
		ActivationControl far = Runtime("Far", 1000f);
		// One frame lets every control check its range: near at x = 0 is in view, far at x = 1000
		// is not.
		Engine.RunFrame();
		Assert.True(On(near));
		Assert.False(On(far));

		far.transform.position = new Vector3(5f, 0f, 0f);
		Engine.RunFrame();
		Assert.True(On(far));

		// The activation box reaches into the view from the location set for it.
		far.transform.position = new Vector3(1000f, 0f, 0f);
		Engine.RunFrame();
		Assert.False(On(far));
		// The box is measured from x = 100 with a reach of 90 along x, so it reaches toward the
		// view near x = 0 while the object stays at 1000.
		far.SetActivationLocation(new Vector2(100f, 0f));
		far._activationDistance = new Vector2(90f, 1f);
		Engine.RunFrame();
		Assert.True(On(far));

		// Switching the object off switches off its children too, and brings them back.
		ActivationControl whole = Runtime("Whole", 1000f);
		// The control now switches the whole game object, so On no longer applies, and the child
		// goes with it through the hierarchy.
		whole._deactivateGameObject = true;
		GameObject child = Assets.Child(whole.gameObject, "Part", new Vector3(1000f, 0f, 0f));
		Engine.RunFrame();
		Assert.False(whole.gameObject.active);
		Assert.False(child.active);
		whole.transform.position = Vector3.zero;
		Engine.RunFrame();
		Assert.True(whole.gameObject.active);
		Assert.True(child.active);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ReferencesLinksAndAMinimumTimeKeepAnObjectOnOutOfView()
	{
		LevelHelpers.OpenLanding();

		ActivationControl plain = Runtime("Plain", 1000f);
		ActivationControl kept = Runtime("Kept", 1000f);
		// The reference keeps it on until Release further down.
		kept.AddRef();
		ActivationControl timed = Runtime("Timed", 1000f);
		// The 30 frames run below outlast this 0.5 s, after which it goes off.
		timed.SetMinDeactivationTime(0.5f);
		ActivationControl linked = Runtime("Linked", 1000f);
		ActivationControl linker = Runtime("Linker", 0f);
		// Linked stays on while linker is in view; moving linker to -1000 lets both go.
		linker.AddLinks(new GameObject[] { linked.gameObject });
		Engine.RunFrame();
		Assert.False(On(plain));
		Assert.True(On(kept));
		Assert.True(On(timed));
		Assert.True(On(linked));

		Engine.RunFrames(30);
		Assert.False(On(timed));
		kept.Release();
		linker.transform.position = new Vector3(-1000f, 0f, 0f);
		Engine.RunFrame();
		Assert.False(On(kept));
		Assert.False(On(linked));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AControlWithoutAutoActivationIsSwitchedByHand()
	{
		LevelHelpers.OpenLanding();

		// As LightSwitchTrigger does: off at once, even in view, then on for at least 30 s.
		ActivationControl light = Runtime("Light", 0f);
		Engine.RunFrame();
		light._disableAutoActivate = true;
		// With auto-activation off, CheckRange switches it off at once although it stands at x =
		// 0, and the next frame doesn't switch it back.
		light.CheckRange();
		Assert.False(On(light));
		Engine.RunFrame();
		Assert.False(On(light));

		// The minimum is set before auto-activation comes back, so moving out of view doesn't
		// switch it off.
		light.SetMinDeactivationTime(30f);
		light._disableAutoActivate = false;
		light.transform.position = new Vector3(1000f, 0f, 0f);
		Engine.RunFrame();
		Assert.True(On(light));
		Assert.Empty(Engine.Errors);
	}
}
