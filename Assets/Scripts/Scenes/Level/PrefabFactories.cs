/*
 * Builds one prefab factory for each kind of pooled game object when the component wakes. The
 * factories are published through static fields, so other level scripts can spawn submarines,
 * bombs, rockets and rewards without holding a reference to this component. The factories exist
 * only after this Awake has run, and each new instance replaces all of them.
 */
using System;
using UnityFramework;
using UnityFramework.Extensions;
 
namespace Assets.Scripts.Scenes.Level
{
 
public class PrefabFactories : ApplicationScript<GameApplication>
{
    /// <summary>
    /// These fields are static and reassigned on every Awake, so references copied earlier keep
    /// pointing at the previous factories.
    /// </summary>
    public static UnityFramework.API.IPrefabFactory SmallSubmarineFactory;
    public static UnityFramework.API.IPrefabFactory MediumSubmarineFactory;
    public static UnityFramework.API.IPrefabFactory LargeSubmarineFactory;
    public static UnityFramework.API.IPrefabFactory HugeSubmarineFactory;
    public static UnityFramework.API.IPrefabFactory BombFactory;
    public static UnityFramework.API.IPrefabFactory MegaBombFactory;
    public static UnityFramework.API.IPrefabFactory RocketFactory;
    public static UnityFramework.API.IPrefabFactory RewardFactory;
 
    /// <summary>
    /// Creates prefab factories on awake
    /// </summary>
    private void Awake()
    {
        // Logging performance stats
        var startTime = DateTime.Now;
        SmallSubmarineFactory   = Application.CreatePrefabFactory(PrefabResource.SmallSubmarine);
        MediumSubmarineFactory  = Application.CreatePrefabFactory(PrefabResource.MediumSubmarine);
        LargeSubmarineFactory   = Application.CreatePrefabFactory(PrefabResource.LargeSubmarine);
        HugeSubmarineFactory    = Application.CreatePrefabFactory(PrefabResource.HugeSubmarine);
        BombFactory             = Application.CreatePrefabFactory(PrefabResource.Bomb);
        MegaBombFactory         = Application.CreatePrefabFactory(PrefabResource.MegaBomb);
        RocketFactory           = Application.CreatePrefabFactory(PrefabResource.Rocket);
        RewardFactory           = Application.CreatePrefabFactory(PrefabResource.Reward);
        // Logs the elapsed wall-clock time for all eight factory creations, in milliseconds.
        Log.Message("Prefab factories created in {0} msec", (DateTime.Now - startTime).TotalMilliseconds);
    }
}
}
