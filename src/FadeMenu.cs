/*
 * FadeMenuBase runs a menu through fade-in, fully visible and fade-out phases from InternalUpdate,
 * using real elapsed time capped at 0.1 seconds per frame. Fade rises toward 1 over AppearTime and
 * falls toward 0 over DisappearTime. While Fade is below 1, Render draws the background and hands
 * the elements to a fader built by the subclass's CreateFader from the GetItems list. At 1 it
 * renders the live elements and updates the updatable ones. FadeToMenu starts the fade-out and
 * records a target; at Fade 0 the menu manager pops this menu or swaps in the target, then
 * OnCompleted fires. FadingMenu<T> supplies the fader by constructing T.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class FadeMenuBase : MenuBase {
	
	protected Color _backgroundColor = new Color(PidGUI.BackgroundColor.r, PidGUI.BackgroundColor.g, PidGUI.BackgroundColor.b, 0.9f);
	protected virtual Color BackgroundColor {
		// Scales the stored alpha by Fade, so at Fade 0.5 the default 0.9 alpha becomes 0.45.
		get { return new Color(_backgroundColor.r, _backgroundColor.g, _backgroundColor.b, _backgroundColor.a * Fade); }
		set { _backgroundColor = value; }
	}
	
	public float Fade {
		get { return _fade; }
		protected set { _fade = value; }
	}
	private float _fade = 0.0f;
	
	private MenuBase FadeTarget {
		get { return _fadeTarget; }
		set { 
			// Every assignment, null included, rebuilds the fader from fresh element copies, so
			// each transition starts from the elements' current state.
			_fadeTarget = value;
			_fader = CreateFader();
			_fader.Initialize(GetItems());
		}
	}
	private MenuBase _fadeTarget = null;
	
	public float AppearTime {
		get { return _appearTime; }
		set { _appearTime = value; }
	}
	public float DisappearTime {
		get { return _disappearTime; }
		set { _disappearTime = value; }
	}
	
	private float _appearTime = 0.333f;
	private float _disappearTime = 0.333f;
	
	public override bool Transparent {
		// BackgroundColor already includes Fade, so this is the base alpha times Fade squared;
		// with the default 0.9 alpha it is always true.
		get { return BackgroundColor.a * Fade < 1.0f; }
	}
	private bool _completed = false;
	
	private ICustomFader _fader = null;
	
	public delegate void CompletedCallback (MenuBase m);
	public CompletedCallback OnCompleted;
	
	/// <summary>
	/// NaN marks that no frame has been seen yet, so the first update gets a zero delta.
	/// </summary>
	float _last = float.NaN;
	
	private List<PidUIElement> _elements = new List<PidUIElement>();
	private List<IPidUIUpdatable> _updatables = new List<IPidUIUpdatable>();
	
	/// <summary>
	/// Updatable elements also go into a second list so that only they receive Update calls once
	/// the menu is fully visible; the element is returned for further setup.
	/// </summary>
	protected ET RegisterElement<ET>(ET element) where ET : PidUIElement {
		if(element is IPidUIUpdatable) {
			_updatables.Add((IPidUIUpdatable)element);
		}
		_elements.Add(element);
		return element;
	}
	
	/// <summary>
	/// Hands the fader clones rather than the live elements held in _elements.
	/// </summary>
	protected virtual PidUIElement[] GetItems() {
		PidUIElement[] t = new PidUIElement[_elements.Count];
		for(int i = 0; i < _elements.Count; i++) {
			t[i] = _elements[i].Clone();
		}
		return t;
	}
	
	public override void InternalUpdate (Controller c)
	{
		// Find the difference between frames.
		if(float.IsNaN(_last)) {
			_last = Time.realtimeSinceStartup;
		}
		float delta = Time.realtimeSinceStartup - _last;
		
		// Don't allow diffs that are too large.
		delta = Mathf.Min(delta, 0.1f);
		
		// Store this update to find the diff next frame.
		_last = Time.realtimeSinceStartup;
		
		// Which way is the fade going?
		if(Fade <= 1.0f && !_completed) {
			// With AppearTime 0.333 and a capped 0.1 s frame, Fade climbs about 0.3 per frame and
			// reaches 1 after four such frames; Clamp01 keeps it within 0 to 1.
			Fade = Mathf.Clamp01(Fade + delta / AppearTime);
		}else if(Fade >= 0.0f && _completed) {
			Fade = Mathf.Clamp01(Fade - delta / DisappearTime);
		}
		// The menu stack is only changed once fully faded out, and OnCompleted runs after the pop
		// or swap.
		if(Fade == 0.0f && _completed) {
			// Do the needed transitions.
			if(FadeTarget == null) {
				MM.Get._menuManager.PopMenu(this);
			}else {
				MM.Get._menuManager.SwapMenu(this, FadeTarget);
			}
			
			// Do the first desired action from subclass
			if(OnCompleted != null) {
				OnCompleted(this);
			}
			
			// Reset myself so I may return later if needed.
			_completed = false;
			// Going through the setter with null also rebuilds the fader, ready for a later
			// fade-in.
			if(FadeTarget != null){
				FadeTarget = null;
			}
		} else if(Fade == 1.0f && !_completed) {
			// On a fade-in set up by SetupFade, the source menu stays the target so Render can
			// blend toward its background, and is dropped once Fade reaches 1.
			if(FadeTarget != null){
				FadeTarget = null;
			}
			foreach(IPidUIUpdatable u in _updatables) {
				u.Update(c, delta);
			}
			VisibleUpdate(c);
		}
	}
	
	/// <summary>
	/// Initializes the next menu and, if it also fades, points its target back here so its fade-in
	/// blends from this menu's colour.
	/// </summary>
	protected void FadeToMenu(MenuBase menu) {
		if(menu != null) {
			menu.Init();
		}
		if(menu is FadeMenuBase) {
			((FadeMenuBase)menu).SetupFade(this);
		}
		FadeTarget = menu;
		// The swap or pop sound is raised here only when PlayMenuSounds is false.
		if(!PlayMenuSounds) {
			if(FadeTarget != null) {
				MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.SWAP_MENU);
			}else {
				MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.POP_MENU);
			}
		}
		// Set last; from the next InternalUpdate the fade runs downward.
		_completed = true;
	}
	
	protected virtual void Complete() {
		// No target means the menu is popped when the fade-out ends.
		FadeToMenu(null);
	}
	
	public override void Render ()
	{
		if(Fade < 1.0f) {//Transition or fade out.
			// Covers a fade where FadeTarget was never assigned, such as a first appearance
			// without SetupFade.
			if(_fader == null){
				_fader = CreateFader();
				_fader.Initialize(GetItems());
			}
			Color bgcolor;
			if(FadeTarget != null && FadeTarget is FadeMenuBase) {
				Color c1 = BackgroundColor, c2 = ((FadeMenuBase)FadeTarget).BackgroundColor;
				c1.a = c2.a = 1.0f;
				// f runs from 1 at full Fade to 0.5 at Fade 0, so the colour is never less than
				// half this menu's and is an even mix at Fade 0; both alphas are forced to 1, so
				// the mix is opaque.
				float f = Fade * 0.5f + 0.5f;
				bgcolor = c1 * f + c2 * (1.0f - f);
			}else {
				bgcolor = BackgroundColor;
			}
			PidGUI.matrix = Matrix4x4.identity;
			PidGUI.DrawRect(PidGUI.ScreenArea, bgcolor);
			_fader.Render (Fade);
		}else {//Normal rendering, no fading.
			PidGUI.matrix = Matrix4x4.identity;
			PidGUI.DrawRect(PidGUI.ScreenArea, BackgroundColor);
			foreach(PidUIElement e in _elements) {
				e.Render();
			}
			VisibleRender();
		}
	}
	
	///<summary>
	/// Do not call manually, for setting up fading between menus.
	///</summary>
	public void SetupFade(MenuBase fadeSource) {
		// Resets _completed so this menu fades in, and initializes the source so it can still be
		// drawn as the blend target.
		_completed = false;
		fadeSource.Init();
		FadeTarget = fadeSource;
	}
	
	protected abstract ICustomFader CreateFader();
	
	protected virtual void VisibleRender() {}
	
	protected virtual void VisibleUpdate(Controller c) {}
}

public abstract class FadingMenu<T> : FadeMenuBase where T : ICustomFader, new() {
	
	/// <summary>
	/// T needs a parameterless constructor, since a new fader is made for each transition.
	/// </summary>
	protected sealed override ICustomFader CreateFader ()
	{
		return new T();
	}
}
