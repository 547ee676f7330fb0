/*
 * Plain data record for a quest item's display and count fields.
 */
using UnityEngine;

public class BackpackQuestItem
{
    public string _texture;
    public int _count;
    public int _maxCount;
    public string _name;
    public string _backpackName;
    public string _description;
    public bool _isInfinite;
}
