/*
 * A breakable shield piece for Brice. It starts hidden and inactive, and Revive shows and arms it.
 * A NormalBeam grape striking an armed piece is consumed, the piece is removed and the break sound
 * plays. Remove notifies Brice before clearing the flag, so IsActive still reads true during that
 * call.
 */
using UnityEngine;

public class BriceShieldPart : MonoBehaviour, ICollisionBehaviour
{
    public Brice _brice;
    public int _layer;
    private bool _isActive;

    public AudioClip _audioBreak;
    public AudioClip _audioSpawn;

    public void Start()
    {
        CollisionBehavior cb = transform.FindChild("_Collision").GetComponent<CollisionBehavior>();
        cb.RegisterListner( this );
        cb._onGrapeCollideCallback += OnGrapeCollide;
        cb._collideWithGrape = true;
        cb.gameObject.layer = LayerMask.NameToLayer("CollisionBehaviourNoSelf");

        _isActive = false;
        SetVisible(false);
    }

    public void Revive()
    {
        if (_audioSpawn != null)
        {
            MM.Get._audioManager.PlaySound(_audioSpawn, false, transform.position);
        }

        SetVisible(true);
        _isActive = true;
    }

    private void SetVisible(bool b)
    {
        GetComponent<MeshRenderer>().enabled = b;

        // The glow child is optional; only the main renderer is required.
        Transform visualEffect = transform.FindChild("part_glow");

        if (visualEffect != null)
        {
            visualEffect.GetComponent<MeshRenderer>().enabled = b;
        }
    }

    public void Remove()
    {
        _brice.OnShieldPartWasHit(this);
        _isActive = false;
        SetVisible(false);
    }

    public bool OnGrapeCollide(GravityGrape gg)
    {
        if (_isActive && gg._type == GravityGrape.Type.NormalBeam)
        {
            gg.Remove();
            Remove();

            if (_audioBreak != null)
            {
                MM.Get._audioManager.PlaySound(_audioBreak, false, transform.position);
            }

            return true;
        }

        // Inactive parts and other grape types leave the grape untouched and return false.
        return false;
    }

    public bool IsActive()
    {
        return _isActive;
    }

    public CollisionBehavior.Type _type
    {
        get { return CollisionBehavior.Type.noType; }
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        if (!_isActive)
        {
            return;
        }
    }
}
