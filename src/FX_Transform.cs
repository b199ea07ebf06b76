/*
 * Drives an axis-based move, rotate or scale on demand. SetMode sets the per-second speed that
 * Update applies to Object while Incremental is on. With Incremental off, an Attack plays a
 * one-shot tween towards AttackTransform, optionally fires a projectile and tweens back. Start
 * resolves SetAxis into a unit vector before Update uses it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FX_Transform : MonoBehaviour
{
    public enum Action { move, rotate, scale };
    public enum Axis { up, down, forward, back, left, right };
    public enum Mode { Build, Battle, Stun, Attack };
    public Transform Object;
    public Action SetAction;
    public float AttackDuration;
    public Vector3 AttackTransform;
    public LeanTweenType TransformTween;
    public bool Projectile;
    public bool Reset;
    public float ResetDuration;
    public LeanTweenType ResetTween;
    public bool Incremental;
    public Axis SetAxis;
    public float BattleSpeed;
    public float BuildSpeed;

    float _Duration;
    float _Speed;
    Vector3 _Transform;
    Vector3 _Axis;

    void Start()
    {
        switch (SetAxis)
        {
            case Axis.up: _Axis = Vector3.up; break;
            case Axis.down: _Axis = Vector3.down; break;
            case Axis.forward: _Axis = Vector3.forward; break;
            case Axis.back: _Axis = Vector3.back; break;
            case Axis.left: _Axis = Vector3.left; break;
            case Axis.right: _Axis = Vector3.right; break;
        }
    }

    void Update()
    {
        // _Speed stays 0 until SetMode picks Build or Battle, so nothing moves before then.
        if (!Incremental) { return; }

        switch (SetAction)
        {
            case Action.move:
                // E.g. BattleSpeed 2 with axis up moves Object 2 units per second along its local
                // up.
                Object.Translate(_Axis * _Speed * Time.deltaTime);
                break;
            case Action.rotate:
                Object.Rotate(_Axis * _Speed * Time.deltaTime);
                break;
            case Action.scale:
                Object.localScale += (_Axis * _Speed * Time.deltaTime);
                break;
        }
    }

    public void SetMode(Mode _Mode)
    {
        switch (_Mode)
        {
            case Mode.Build: _Speed = BuildSpeed; break;
            case Mode.Battle: _Speed = BattleSpeed; break;
            // Stun halts incremental motion by zeroing the speed and leaves any running tween
            // untouched.
            case Mode.Stun: _Speed = 0; break;
            case Mode.Attack:
                // Incremental components ignore Attack entirely.
                if (Incremental) { return; }

                var anim = AnimateTransform(AttackTransform, AttackDuration);
                anim.tweenType = TransformTween;
                if (Projectile) { anim.setOnComplete(SpawnProjectile); }
                break;
        }
    }

    /// <summary>
    /// Tweens this component's gameObject, not Object; _Transform is a position, Euler angles or a
    /// scale depending on SetAction.
    /// </summary>
    public LTDescr AnimateTransform(Vector3 _Transform, float _Duration)
    {
        LTDescr anim = new LTDescr();

        switch (SetAction)
        {
            case Action.move:
                anim = LeanTween.move(gameObject, _Transform, _Duration);
                break;
            case Action.rotate:
                anim = LeanTween.rotate(gameObject, _Transform, _Duration);
                break;
            case Action.scale:
                anim = LeanTween.scale(gameObject, _Transform, _Duration);
                break;
        }

        return anim;
    }

    void SpawnProjectile()
    {
        BFAnimationListener listener = gameObject.FindComponent<BFAnimationListener>();
        listener.SpawnProjectile(0);

        if (Reset)
        {
            // Vector3.one is the reset target for every action, so a move returns to (1,1,1) and a
            // rotate to one degree on each axis.
            LTDescr anim = AnimateTransform(Vector3.one, ResetDuration);
            anim.tweenType = ResetTween;
        }
    }
}
