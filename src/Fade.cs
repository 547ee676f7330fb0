/*
 * Tracks one timed fade value between 0 and 1. Start sets the direction, the duration and the
 * completion callback, and Update, called once per frame, moves the value toward its end, then
 * runs the callback and sets the state to None so Done returns true.
 */
using UnityEngine;

public class Fade
{
   public delegate void FadeFunc(Fade f);

   public enum FadeState { None, FadeIn, FadeOut };

   private FadeState _fadeState;

   private float _fadeValue = 1.0F;
   /// <summary>
   /// Holds the duration passed to Start, not a timestamp; Update zeroes it when the fade
   /// completes.
   /// </summary>
   private float _fadeStartTime = 0.0F;
   private float _fadeTime = 0.0F;

   private FadeFunc _fadeCallback = null;

   private int _waitFrames = 0;
   
   
   public float value
   {
      get { return _fadeValue; }
   }
   
   public FadeState state
   {
      get { return _fadeState; }
   }
   
   
   public void Start(FadeState state, float fadeTime, FadeFunc done) 
   {
      _fadeStartTime = fadeTime;
      _fadeState = state;
      if(state == FadeState.FadeIn) 
      {
         _fadeValue = 0.0F;
         // A fade-in holds its value at 0 for 20 Update calls before any time is counted.
         _waitFrames = 20;
      }
      else if(state == FadeState.FadeOut) 
      {
         _fadeValue = 1.0F;
      }
      
      _fadeCallback = done;
   }
   
   
   public void Update() 
   {  
      if((_waitFrames > 0) || (MM.Get._userManager.InUI)) 
      {
         if(_waitFrames > 0) _waitFrames --;
         return;
      }
      
      _fadeTime += PidTimer._pausedDeltaTime;
      
      // While a menu is open the value keeps being clamped instead of finishing. Example: a
      // duration of 1.5 and 0.75 elapsed gives 0.5 on a fade-out.
      if((_fadeTime < _fadeStartTime) || (MM.Get._menuManager.IsMenuOpen()))
      {
         if(state == FadeState.FadeOut) 
         {
            _fadeValue = Mathf.Clamp01(1.0F - _fadeTime / _fadeStartTime);
         }
         if(state == FadeState.FadeIn) 
         {
            _fadeValue = Mathf.Clamp01(_fadeTime / _fadeStartTime);
         }
      }
      else
      {
         _fadeStartTime = 0.0F;
         _fadeTime = 0.0F;
         
         if(state == FadeState.FadeIn) 
         {
            _fadeValue = 1.0F;
         }
         else if(state == FadeState.FadeOut) 
         {
            _fadeValue = 0.0F;
         }
         
         if(_fadeCallback != null) _fadeCallback(this);
         
         // If the callback restarts this same Fade with a nonzero duration, the duration is no
         // longer 0, so the new state is kept instead of becoming None.
         if(_fadeStartTime == 0.0F) _fadeState = FadeState.None;
      }
   }
   
   
   public bool Done() 
   {
      return _fadeState == FadeState.None;
   }
}
