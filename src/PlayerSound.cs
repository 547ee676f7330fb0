/*
 * Picks and plays the player's action sounds. GetClip maps each Action to a clip, and Play hands
 * that clip to the audio manager. Step, jump, land, turn and stop sounds depend on the owning
 * PlayerBase's current audio environment and come from the surface-aware holders. Awake must run
 * before GetClip or Play, because it caches that PlayerBase from the parent transform. Holders
 * with several clips per surface pick one at random and use the shared GetRandom helper to try to
 * avoid repeating the previous pick.
 */
using UnityEngine;

public class PlayerSound : MonoBehaviour
{
    public enum Action
    {
        STEP,
        JUMP,
        LAND,
        TURN,
        STOP,

        //crawling
        TO_CRAWL,
        CRAWL,
        CRAWL_TURN,
        DUCK,
        STAND,

        //others
        THROW,
        THROW_BEAM,
        THROW_GRAVEL,
        BEAM_ENTER,
        BEAM_LOOP,
        BEAM_EXIT,
        VEST_HIT,
        VEST_DESTROY,
        SLINGSHOT_STRETCH,
        SLINGSHOT_RELEASE,
        SIT_DOWN,
        LISTEN,
        GOT_QUEST_ITEM,

        //death
        DEATH,
        FALLING_DEATH,
        COOP_DEATH,

        //boots
        BOOTS_ON,
        BOOTS_LOOP,
        BOOTS_OFF,
    }

    /// <summary>
    /// Set in Awake and read on every surface lookup and in Play's error message.
    /// </summary>
    private PlayerBase _player;

    public SoundHolderMultiple _step;
    public SoundHolder _turn;    
    public SoundHolder _stop;
    public SoundHolder _jump;
    public SoundHolder _land;
    public AudioClip _throw;
    public AudioClip _throwBeam;
    public AudioClip _throwGravel;
    public AudioClip _enterBeam;
    public AudioClip _loopBeam;
    public AudioClip _exitBeam;
    public AudioClip _bootsOn;
    public AudioClip _bootsLoop;
    public AudioClip _bootsOff;
    public AudioClip[] _deaths;

    public AudioClip[] _crawls;
    public AudioClip _duck;
    public AudioClip _stand;
    public AudioClip _toCrawl;
    public AudioClip _crawlTurn;

    public AudioClip _vestHit;
    public AudioClip _vestDestroy;

    public AudioClip _slingshotStretch;
    public AudioClip _slingshotRelease;
    public AudioClip _sitDown;
    public AudioClip _listen;
    public AudioClip _questItemAcquired;
    
    [System.Serializable]
    public class SoundHolder
    {
        public AudioClip _neutral;
        public AudioClip _wood;
        public AudioClip _gravitProof;
        public AudioClip _carpet;
        public AudioClip _stone;
        public AudioClip _metal;        
        public AudioClip _tile;

        /// <summary>
        /// Returns the surface's own clip when one is assigned, because Unity's object truth test
        /// treats an unassigned clip as false. Otherwise it falls back to _neutral, which may
        /// itself be null.
        /// </summary>
        public AudioClip Get( AudioEnvironment.Type ae )
        {
            if ( ae == AudioEnvironment.Type.DEFAULT && _neutral ) return _neutral;
            if ( ae == AudioEnvironment.Type.WOOD && _wood ) return _wood;
            if ( ae == AudioEnvironment.Type.GRAVITY_PROOF && _gravitProof ) return _gravitProof;
            if ( ae == AudioEnvironment.Type.CARPET && _carpet ) return _carpet;
            if ( ae == AudioEnvironment.Type.STONE && _stone ) return _stone;
            if ( ae == AudioEnvironment.Type.METAL && _metal ) return _metal;            
            if ( ae == AudioEnvironment.Type.TILE && _tile ) return _tile;
            return _neutral;
        }
    }


    [System.Serializable]
    public class SoundHolderMultiple
    {
        public AudioClip[] _neutral;
        public AudioClip[] _wood;
        public AudioClip[] _gravitProof;
        public AudioClip[] _carpet;
        public AudioClip[] _stone;
        public AudioClip[] _metal;
        public AudioClip[] _tile;
        /// <summary>
        /// Shared by all surface arrays of this holder, so repeat avoidance compares against the
        /// last pick whichever surface it came from; -1 matches no index on the first pick.
        /// </summary>
        public int _lastPlayed = -1;

        /// <summary>
        /// Every array must be non-null because its Length is read. An empty surface array falls
        /// through to the neutral array, and null comes back only when the neutral array is empty
        /// too.
        /// </summary>
        public AudioClip Get( AudioEnvironment.Type ae )
        {
            if ( ae == AudioEnvironment.Type.DEFAULT && _neutral.Length > 0 ) return _neutral[GetRandom( ref _lastPlayed, _neutral.Length, 3 )];
            if ( ae == AudioEnvironment.Type.WOOD && _wood.Length > 0 ) return _wood[GetRandom( ref _lastPlayed, _wood.Length, 3 )];
            if ( ae == AudioEnvironment.Type.GRAVITY_PROOF && _gravitProof.Length > 0 ) return _gravitProof[GetRandom( ref _lastPlayed, _gravitProof.Length, 3 )];
            if ( ae == AudioEnvironment.Type.CARPET && _carpet.Length > 0 ) return _carpet[GetRandom( ref _lastPlayed, _carpet.Length, 3 )];
            if ( ae == AudioEnvironment.Type.STONE && _stone.Length > 0 ) return _stone[GetRandom( ref _lastPlayed, _stone.Length, 3 )];
            if ( ae == AudioEnvironment.Type.METAL && _metal.Length > 0 ) return _metal[GetRandom( ref _lastPlayed, _metal.Length, 3 )];
            if ( ae == AudioEnvironment.Type.TILE && _tile.Length > 0 ) return _tile[GetRandom( ref _lastPlayed, _tile.Length, 3 )];
            if ( _neutral.Length > 0 ) return _neutral[GetRandom( ref _lastPlayed, _neutral.Length, 3 )];
            
            return null;
        }
    }

    public AudioClip GetClip(Action sound)
    {
        if (sound == Action.STEP) return _step.Get(_player._audioEnvironment);        
        if (sound == Action.JUMP) return _jump.Get(_player._audioEnvironment);
        if (sound == Action.LAND) return _land.Get(_player._audioEnvironment);
        if (sound == Action.TURN) return _turn.Get(_player._audioEnvironment);
        if (sound == Action.STOP) return _stop.Get(_player._audioEnvironment);
        if (sound == Action.TO_CRAWL) return _toCrawl;
        // Picks uniformly from all crawl clips, so _crawls needs at least one entry.
        if (sound == Action.CRAWL) return _crawls[Random.Range(0, _crawls.Length)];
        if (sound == Action.CRAWL_TURN) return _crawlTurn;
        if (sound == Action.DUCK) return _duck;
        if (sound == Action.STAND) return _stand;
        if (sound == Action.THROW) return _throw;        
        if (sound == Action.THROW_BEAM) return _throwBeam;
        if (sound == Action.THROW_GRAVEL) return _throwGravel;
        if (sound == Action.BEAM_ENTER) return _enterBeam;
        if (sound == Action.BEAM_LOOP) return _loopBeam;
        if (sound == Action.BEAM_EXIT) return _exitBeam;
        if (sound == Action.VEST_HIT) return _vestHit;
		if (sound == Action.VEST_DESTROY) return _vestDestroy;
        if (sound == Action.SLINGSHOT_STRETCH) return _slingshotStretch;
        if (sound == Action.SLINGSHOT_RELEASE) return _slingshotRelease;
        if (sound == Action.SIT_DOWN) return _sitDown;
        if (sound == Action.LISTEN) return _listen;
        if (sound == Action.GOT_QUEST_ITEM) return _questItemAcquired;
        // Indexes 0 to 2 are the random deaths, 3 the falling death and 4 the co-op death, so
        // _deaths needs at least five entries.
        if (sound == Action.DEATH) return _deaths[Random.Range(0, 3)];        
        if (sound == Action.FALLING_DEATH) return _deaths[3];
        if (sound == Action.COOP_DEATH) return _deaths[4];
        if (sound == Action.BOOTS_ON) return _bootsOn;
        if (sound == Action.BOOTS_LOOP) return _bootsLoop;
        if (sound == Action.BOOTS_OFF) return _bootsOff;
        
        // Any Action without a branch yields null, which Play reports as an error.
        return null;
    }

    public void Awake()
    {
        // Requires this object to have a parent carrying a PlayerBase component.
        _player = transform.parent.GetComponent<PlayerBase>();
    }

    public AudioObject Play(Action sound, bool loop, bool followPlayer)
    {
        AudioClip clip = GetClip(sound);
        if (clip)
        {
            // Passing the transform lets the sound follow the player; otherwise only the current
            // position is used.
            if (followPlayer) return MM.Get._audioManager.PlaySound(clip, loop, transform);
            return MM.Get._audioManager.PlaySound(clip, loop, transform.position);
        }

        // Reached when GetClip gives null or an unassigned clip; the caller then gets null instead
        // of an AudioObject.
        Debug.LogError("Could not play sound " + sound + " (audio environment " + _player._audioEnvironment + ") on " + transform.parent.gameObject.name + ".");
        return null;
    }

    /// <summary>
    /// Draws up to times indices and stops early once a draw differs from the previous pick. The
    /// recursive call receives the repeated value, so it still compares against the original pick.
    /// With last 2 and times 3, a first draw of 2 repeats, a second draw of 2 repeats, and the
    /// third draw is kept whatever it is. With length 1 the result is always 0.
    /// </summary>
    private static int GetRandom(ref int last, int length, int times)
    {        
        times--;
        int old = last;
        last = Random.Range( 0, length );
        if ( times > 0 && last == old )
        {
            GetRandom( ref last, length, times );
        }
        return last;
    }
}
