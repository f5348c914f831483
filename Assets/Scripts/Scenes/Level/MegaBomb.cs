using System.Collections;
using System.Linq;
using Assets.Scripts.Helpers;
using UnityEngine;
using UnityFramework.Extensions;
using Random = UnityEngine.Random;
 
namespace Assets.Scripts.Scenes.Level
{
/// <summary>
/// Falls while slowing down, arms after crossing the limit trigger, and explodes at the water
/// bottom by growing its collider.
/// </summary>
public class MegaBomb : UnityFramework.ApplicationServices.PrefabInstance<GameApplication>
{
    private readonly int _animationSpeed  = Animator.StringToHash("AnimationSpeed");
    private readonly int _bombAnimation   = Animator.StringToHash("MegaBombAnimation");
    private          Animator _animator;
    private          Rigidbody2D _rigidbody;
    private          MinMaxCurrentValue<float> _speed;
    private          bool _active;
    private          bool _armed;
 
    private float _speedVelocity;
    private float _decelerationTime;
 
    public          UnityEngine.UI.Image    BombImage;
    public          BombBubbles             Bubbles;
    public          BombExplosion           Explosion;
    public          MegaBombCollider        BombCollider;
 
    public          AudioSource             ASLaunch;
    public          AudioSource             ASExplosion;
    public          AudioSource             ASSink;
 
    /// <summary>
    /// Return TRUE if the bomb is active in the game
    /// </summary>
    public bool Active
    {
        get { return _active; }
    }
 
    /// <summary>
    /// Return TRUE if the bomb already reached the top limit and can destory the rocket
    /// </summary>
    public bool Armed
    {
        get { return _armed; }
    }
 
    /// <summary>
    /// Looks up for the first active mega bomb
    /// </summary>
    public static MegaBomb FindActiveInstance()
    {
        // Returns null when none is active. Every object tagged MegaBomb must carry this
        // component.
        return GameObject
            .FindGameObjectsWithTag("MegaBomb")
            .Select(bomb => bomb.GetComponent<MegaBomb>())
            .FirstOrDefault(bomb => bomb.Active);
    }
 
    /// <summary>
    /// Damage dealt to a rocket
    /// </summary>
    public int Damage
    {
        get { return Specification.MegaBomb.GetDamage(); }
    }
 
    /// <summary>
    /// Explodes the bomb
    /// </summary>
    public void Explode()
    {
        StartCoroutine(ExplodeCoroutine());
    }
 
    /// <summary>
    /// Restart the bomb for reused prefab instance
    /// </summary>
    private void OnEnable()
    {
        // Start runs once per object, so reused instances reinitialize here. First use goes
        // through Start.
        if (IsRecycled)
            Initialize();
    }
 
    /// <summary>
    /// Initialize the bomb
    /// </summary>
    private void Awake()
    {
        _rigidbody          = gameObject.GetComponent<Rigidbody2D>();
        _animator           = gameObject.GetComponent<Animator>();
        // Creating speed of the bomb
        var speed           = Specification.MegaBomb.GetSpeed();
        // Speed starts at the maximum and eases toward the minimum in FixedUpdate.
        _speed              = new MinMaxCurrentValue<float>(speed.Min, speed.Max, speed.Max);
        // Create deceleration time
        _decelerationTime   = Specification.MegaBomb.GetDecelerationTime();
    }
 
    /// <summary>
    /// Initialize object on scene start
    /// </summary>
    private void Start()
    {
        Initialize();
    }
 
    /// <summary>
    /// Process object SmoothDamp
    /// </summary>
    private void FixedUpdate()
    {
        // Once the speed reaches the minimum, SmoothDamp is skipped. The negative Y velocity makes
        // the bomb move down.
        if (!_active)
            return;
        // Decelerate the bomb
        if (!Mathf.Approximately(_speed.Current, _speed.Min))
            _speed.Current = Mathf.SmoothDamp(_speed.Current, _speed.Min, ref _speedVelocity,
                                              _decelerationTime);
        // Set the velocity
        _rigidbody.velocity = new Vector2(0, -_speed.Current);
    }
 
    /// <summary>
    /// Processes collisions with other objects
    /// </summary>
    private void OnTriggerEnter2D(Collider2D coll)
    {
        // Explode on water level
        if (_active && coll.gameObject.name == "WaterBottom")
            Explode();
        // Arm the bomb when reaching top limit
        if (_active && coll.gameObject.name == "MegaBombLimit")
            _armed = true;
    }
 
    /// <summary>
    /// Initialize the bomb
    /// </summary>
    private void Initialize()
    {
        // Shared by first use and reuse, so every field a previous run changed is reset here.
        _active   = true;
        _armed    = false;
 
        // Setting animation playback parameters
        var animationSpeed = Random.Range(0f, 1f) > 0.5f
                             ? Specification.MegaBomb.GetAnimationSpeed()
                             : -Specification.MegaBomb.GetAnimationSpeed();
        // Random direction and start frame keep bombs from animating in sync.
        var frame = Random.Range(0f, 1f);
        _animator.SetFloat(_animationSpeed, animationSpeed);
        _animator.Play(_bombAnimation, 0, frame);
 
        // Setting initial speed
        _speed.Current = _speed.Max;
 
        // Setting audio parameters
        ASLaunch.volume   = Random.Range(0.3f, 0.4f);
        ASExplosion.volume = Random.Range(0.8f, 0.9f);
        ASSink.volume      = Random.Range(0.8f, 1f);
 
        // Show bubbles if it is enabled
        if (Specification.Graphics.BombBubblesEnabled)
            Bubbles.Enable();
 
        BombImage.SetActive(true);
 
        // The collider stays small and disabled until the explosion.
        BombCollider.Collider.radius = 1;
        BombCollider.Collider.enabled = false;
 
        Application.SoundManager.PlaySound(ASLaunch);
        Application.SoundManager.PlaySound(ASSink, continuous: true);
    }
 
    /// <summary>
    /// Corouting for exlosion
    /// </summary>
    private IEnumerator ExplodeCoroutine()
    {
        // Clearing _active first stops FixedUpdate and keeps later triggers from exploding it
        // again.
        _active = false;
        _rigidbody.velocity = new Vector2(0, 0);
        BombImage.SetActive(false);
        Explosion.Enable();
        Application.SoundManager.PlaySound(ASExplosion);
        Application.SoundManager.StopSound(ASSink);
 
        BombCollider.Collider.enabled = true;
 
        // Radius grows 300 units per second up to 210, about 0.7 s. It is reset afterwards so a
        // reused bomb starts small.
        while (BombCollider.Collider.radius < 210)
        {
            BombCollider.Collider.radius += Time.deltaTime * 300;
            yield return new WaitForEndOfFrame();
        }
 
        BombCollider.Collider.radius = 1;
        BombCollider.Collider.enabled = false;
 
        // Waits 6 s in total so the effects can finish, then hides the object before calling
        // Release.
        yield return new WaitForSeconds(1);
        Bubbles.Disable();
        yield return new WaitForSeconds(5);
        gameObject.SetActive(false);
        Explosion.Disable();
        Release();
    }
}
}
