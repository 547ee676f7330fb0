/*
 * Holds one backpack item's type and inventory state. The _count property clamps the count to
 * between 0 and _maxCount. Both constructors go through Init, which resets every field.
 */
using UnityEngine;

public class BackpackItem {

    public enum Type 
    {
        GravityBeam,
        AntiGravityBoots,
        SmokeBomb,
        Slingshot,
        LaserBeam,
        LifeVest,
        BurstBeam,
        Bomb,
        TimedBomb,
        MusicalBox,
        BagOfGravel,

        None
    }

    public Type _type;
    public bool _isAquired;
    public bool _isInfinite;
    public bool _canEquip;    
    public int _maxCount;    
    public string _name;
    public string _description;

    
    private int __count; // Private Variable for accessor

    // Constructors
    public BackpackItem(Type type)                          { Init(type, false, true); }
    public BackpackItem(Type type, bool ifInfinite, bool canEquip) { Init(type, ifInfinite, canEquip); }

    public void Init(Type type, bool ifInfinite, bool canEquip)
    {
        _type = type;
        _isAquired = false;
        _isInfinite = ifInfinite;        
        _canEquip = canEquip;
        _count = 0;
        _maxCount = 9;
        _name = string.Empty;
        _description = string.Empty;
    }

    public int _count
    {   
        get { return __count; }                             // Accessor
        // Setting 12 with _maxCount 9 stores 9, and -1 stores 0; lowering _maxCount later does not
        // re-clamp a count already stored.
        set { __count = Mathf.Clamp(value, 0, _maxCount);}  // Set Accessor and Clamp value
    }
}
