/*
 * Runs a timed insect-spawning minigame for a PlayMaker FSM. Start turns the three serialized
 * round tables into per-round counts. StartRound expands one round's counts into randomly timed
 * spawns and starts a coroutine that clones template objects on that schedule.
 * DestructionTriggerFired is called when an insect is destroyed. It keeps the bad-insect tally and
 * the butterfly and wasp counts that the coroutine also reads, and it answers butterfly kills with
 * extra wasps. Update polls the FSM score and, once it reaches 1, stops the coroutine and sends
 * the FSM its next-round event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorlaNia
{
  public class HippieSpawnBehavior : MonoBehaviour
  {
    public enum InsectType
    {
      Fly = 1,
      Butterfly = 2,
      Wasp = 3
    }

    [Serializable]
    public class HippieSpawnParameter
    {
      public InsectType insectType;
      public int spawnCount;
    }

    /// <summary>
    /// Each spawn time is drawn between 0 and this many seconds, measured from the start of a pass
    /// over the schedule.
    /// </summary>
    public const int ROUND_DURATION = 20;

    [SerializeField]
    private PlayMakerFSM gameFSM;

    [SerializeField]
    private HippieSpawnParameter[] round1Spawn;

    [SerializeField]
    private HippieSpawnParameter[] round2Spawn;

    [SerializeField]
    private HippieSpawnParameter[] round3Spawn;

    [SerializeField]
    private Transform spawnBucket;

    /// <summary>
    /// One dictionary per round, at index round minus 1, mapping each insect type to how many of it
    /// to spawn.
    /// </summary>
    private Dictionary<InsectType, int>[] spawnConfigs;
    private int roundRemainingBadInsects;
    private bool roundRun;
    /// <summary>
    /// Wasps still owed for killed butterflies. Each one replaces the next scheduled spawn, and any
    /// left at the end of a pass are spawned at once.
    /// </summary>
    private int punishButterflyKillers;
    private Coroutine runningSpawnCoroutine;

    private bool signal;

    private string TemplateNameForInsectType(InsectType t)
    {
      switch (t)
      {
        case InsectType.Fly: return "Fly";
        case InsectType.Butterfly: return "Butterfly";
        case InsectType.Wasp: return "Wasp";
        // Values outside the enum, including 0 since the enum starts at 1, give null.
        default: return null;
      }
    }

    private bool isBad(InsectType t)
    {
      // Flies and wasps count as bad; only butterflies do not.
      return t != InsectType.Butterfly;
    }

    private float Score { get => this.gameFSM.FsmVariables.FindFsmFloat("score").Value; }
    private float NormalizedScore { get => this.gameFSM.FsmVariables.FindFsmFloat("normalizedScore").Value; }

    protected void Start()
    {
      this.spawnConfigs = new Dictionary<InsectType, int>[3];
      this.spawnConfigs[0] = new Dictionary<InsectType, int>();
      foreach (var c in round1Spawn)
      {
        // Indexer assignment, so a type listed twice in one table keeps its last count rather than
        // the sum.
        this.spawnConfigs[0][c.insectType] = c.spawnCount;
      }
      this.spawnConfigs[1] = new Dictionary<InsectType, int>();
      foreach (var c in round2Spawn)
      {
        this.spawnConfigs[1][c.insectType] = c.spawnCount;
      }
      this.spawnConfigs[2] = new Dictionary<InsectType, int>();
      foreach (var c in round3Spawn)
      {
        this.spawnConfigs[2][c.insectType] = c.spawnCount;
      }
    }

    protected void Update()
    {
      // signal is set by StartRound, so the round-advance event is sent once per round once the
      // FSM's score reaches 1. The round is stopped and cleared before the event, since a state
      // entered on it may start the next round at once.
      if (this.signal && this.Score >= 1f)
      {
        if (this.runningSpawnCoroutine != null)
        {
          this.StopCoroutine(runningSpawnCoroutine);
          this.runningSpawnCoroutine = null;
        }
        else
        {
          Debug.LogWarning("No running spawn routine?!");
        }
        this.signal = false;
        gameFSM.SendEvent("HIPPIE_NEXT_ROUND");
      }
    }

    public void StartRound(int round)
    {
      if (round < 1 || round > 3)
      {
        throw new ArgumentException($"Invalid round: {round}");
      }

      this.signal = true;

      var spawnsForRound = new List<SpawnTab>();
      var spawnConfig = this.spawnConfigs[round - 1];
      foreach (var type in spawnConfig.Keys)
      {
        var numToSpawn = spawnConfig[type];
        for (int i = 0; i < numToSpawn; i++)
        {
          // Each copy gets its own random time, so a count of 3 gives three independent spawn
          // times.
          spawnsForRound.Add(new SpawnTab(type, UnityEngine.Random.Range(0f, ROUND_DURATION)));
        }
        if (isBad(type))
        {
          // The tally is added to, not reset, so a count left over from an earlier round carries
          // into this one.
          this.roundRemainingBadInsects += numToSpawn;
        }
      }
      this.roundRun = true;

      // Sort uses SpawnTab.CompareTo to order by time, so the coroutine only has to wait the gap
      // between neighbouring spawns.
      spawnsForRound.Sort();
      this.runningSpawnCoroutine = this.StartCoroutine(this.SpawnInsectsCoroutine(spawnsForRound));
    }

    void spawnForTemplate(string templateName)
    {
      // The clone copies the template's active state, so it is activated explicitly.
      GameObject gameObject = GameObject.Instantiate(GameObject.Find("PhysicsSim/TemplateObjects/" + templateName));
      gameObject.SetActive(true);
    }
    IEnumerator SpawnInsectsCoroutine(List<SpawnTab> spawns)
    {
      while (true)
      {
        // Reset on every pass, so the schedule replays from its first time after each run through;
        // the coroutine ends only when Update stops it.
        float lastTime = 0f;
        foreach (var tab in spawns)
        {
          // A skipped butterfly does not advance lastTime, so its gap folds into the next wait:
          // with times 1, 3 (skipped) and 4, the waits are 1 and 3 seconds.
          if (tab.insectType == InsectType.Butterfly && this.knownButterfles >= 4) continue;

          // Waits the gap since the previous spawn, so times 2.0 then 5.5 give waits of 2.0 and
          // 3.5 seconds.
          yield return new WaitForSeconds(tab.time - lastTime);
          lastTime = tab.time;

          string templateName = TemplateNameForInsectType(tab.insectType);
          // A pending punishment turns this spawn into a wasp, but the counters below still follow
          // the scheduled type.
          if (this.punishButterflyKillers > 0)
          {
            templateName = TemplateNameForInsectType(InsectType.Wasp);
            this.punishButterflyKillers--;
          }
          spawnForTemplate(templateName);

          if (tab.insectType == InsectType.Butterfly)
          {
            this.knownButterfles++;
          }

          if (tab.insectType == InsectType.Wasp)
          {
            this.knownHornets++;
          }

          // Checked after every spawn, so while more than 12 wasps are counted, the unlock is
          // requested again on each further spawn.
          if (this.knownHornets > 12)
          {
            NorlaNiaStateMachine.Instance.UnlockAchievement("AllBees");
          }
        }

        if (this.punishButterflyKillers > 0)
        {
          // Owed wasps that replaced scheduled spawns were not added to the tally; only these
          // end-of-pass ones are.
          this.roundRemainingBadInsects += this.punishButterflyKillers;
        }

        while (this.punishButterflyKillers > 0)
        {
          spawnForTemplate(TemplateNameForInsectType(InsectType.Wasp));
          this.punishButterflyKillers--;
        }
        // A pass that waited for nothing (an empty schedule, or only skipped butterflies) still
        // gives up the frame.
        yield return null;
      }
    }

    private int knownButterfles;
    private int knownHornets;

    public void DestructionTriggerFired(GameObject o)
    {
      // Unity's null check also covers destroyed objects. Any destruction marks the current slap
      // as a kill, which picks HippieSwatter's wet sound.
      if (!o) return;
      HippieSwatter.KilledThisSlap = true;
      if (o.name.Contains("Butterfly"))
      {
        this.knownButterfles--;

        // Only while bad insects remain: one wasp spawns now and is counted in the tally, and two
        // more are owed to later spawns.
        if(this.roundRemainingBadInsects > 0)
        {
          this.punishButterflyKillers += 2;
          this.roundRemainingBadInsects++;

          spawnForTemplate(TemplateNameForInsectType(InsectType.Wasp));
        }
      }
      else
      {
        if (o.name.Contains("Wasp"))
        {
          this.knownHornets--;
        }

        // Every non-butterfly destroyed, whatever its name, lowers the tally.
        this.roundRemainingBadInsects--;
      }
    }

    /// <summary>
    /// One scheduled spawn, holding an insect type and its seconds from the start of a pass.
    /// </summary>
    private class SpawnTab : IComparable<SpawnTab>
    {
      public InsectType insectType;
      public float time;

      public SpawnTab(InsectType insectType, float time)
      {
        this.insectType = insectType;
        this.time = time;
      }

      public int CompareTo(SpawnTab other)
      {
        // Orders by time; a null other sorts after this one.
        return other == null ? -1 : this.time.CompareTo(other.time);
      }
    }
  }
}
