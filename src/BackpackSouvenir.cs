using UnityEngine;

// Souvenir Statics
// Reference to Souvenir Types Enum
// Useful for referencing Souvenir object in Inventory Manager

public class BackpackSouvenir 
{
    // Enum of Souvenir Objects
    public enum Type 
    {
        BusTicket,
        DinnerMenu,
        Pillow,
        ChildrensBook,
        MiniaturePlanet,
        Matches,
        Crayons,
        Statue,
        SilverTeeth,
        MeteroidStone,
        Whistle,
        Rat,
    }

    // Constructors
    public BackpackSouvenir(Type type)    { Init(type); }

    public Type _type;
    public bool _isAquired;
    public string _name;
    public string _description;

    // Initialize
    public void Init(Type type)
    {
        _type = type;
        _isAquired = false;
        _name = string.Empty;
        _description = string.Empty;
    }
}
