/*
 * Tracks the local player's match totals and per-rival win and loss records, with plain
 * serializable save models alongside. UserStatsService holds live NemesisStats keyed by rival
 * unique id and converts to and from UserStatsSaveModel by passing each entry through
 * NemesisStats.Load and Save. RivalData copies another room player's Photon custom properties into
 * its fields, and AddMatchResult counts a result on its Stats when one is present.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class NemesisStats
{
    public string uniqueId;
    public List<string> knownNicknames;
    public int victories;
    public int loses;

    public NemesisStats()
    {
        uniqueId = string.Empty;
        knownNicknames = new List<string>();
        victories = 0;
        loses = 0;
    }

    public void Load(NemesisStatsSaveModel saveModel)
    {
        uniqueId = saveModel.uniqueId;
        // The nickname list is copied in both Load and Save, so a live record and its save model
        // never share one list.
        knownNicknames = new List<string>(saveModel.knownNicknames);
        victories = saveModel.victories;
        loses = saveModel.loses;
    }

    public NemesisStatsSaveModel Save()
    {
        return new NemesisStatsSaveModel
        {
            uniqueId = uniqueId,
            knownNicknames = new List<string>(knownNicknames),
            victories = victories,
            loses = loses
        };
    }
}

/// <summary>
/// Serializable mirror of NemesisStats; its constructor leaves no field null, so a fresh model
/// saves as empty values.
/// </summary>
[System.Serializable]
public class NemesisStatsSaveModel
{
    public string uniqueId;
    public List<string> knownNicknames;
    public int victories;
    public int loses;

    public NemesisStatsSaveModel()
    {
        uniqueId = string.Empty;
        knownNicknames = new List<string>();
        victories = 0;
        loses = 0;
    }
}

public class RivalData
{
    public string UniqueId { get; private set; }
    public string Nickname { get; private set; }
    public string CharacterId { get; private set; }
    public int Level { get; private set; }
    public bool IsGuest { get; private set; }

    public NemesisStats Stats { get; private set; }

    /// <summary>
    /// index selects from PhotonNetwork.PlayerListOthers, so 0 is the first player other than the
    /// local one.
    /// </summary>
    public void ReadCustomProperties(int index)
    {
        // With one player or none in the room there are no rivals, and every property keeps its
        // current value.
        if (PhotonNetwork.PlayerList.Length <= 1)
            return;

        if (PhotonNetwork.PlayerListOthers.Length <= index)
        {
            Debug.LogError($"#Network# tried to read RivalData with index {index} but there are only {PhotonNetwork.PlayerListOthers.Length} rivals");
            return;
        }

        var properties = PhotonNetwork.PlayerListOthers[index].CustomProperties;

        // Each property is copied only when its key is present, so a missing key keeps the
        // previous value. The casts expect string, int and bool and throw InvalidCastException on
        // any other type.
        if (properties.ContainsKey("nickname"))
            Nickname = (string)properties["nickname"];

        if (properties.ContainsKey("uniqueId"))
            UniqueId = (string)properties["uniqueId"];

        if (properties.ContainsKey("characterId"))
            CharacterId = (string)properties["characterId"];

        if (properties.ContainsKey("level"))
            Level = (int)properties["level"];

        if (properties.ContainsKey("isGuest"))
            IsGuest = (bool)properties["isGuest"];

        TryAddNemesisStats();
    }

    public void TryAddNemesisStats()
    {
        if (IsGuest)
        {
            Stats = new NemesisStats();
            return;
        }

        Stats = GunGodz.Users.User.Instance.stats.GetNemesisStats(UniqueId);
    }

    public void AddMatchResult(bool victory)
    {
        // Results are ignored for guests and while Stats has not been set.
        if (IsGuest || Stats == null)
            return;

        if (victory)
            Stats.victories += 1;
        else
            Stats.loses += 1;
    }
}

[System.Serializable]
public class UserStatsSaveModel
{
    public int totalMatchs;
    public int lifetimeVictories;
    public int lifetimeLoses;
    /// <summary>
    /// Keyed by rival unique id, matching UserStatsService.nemesis.
    /// </summary>
    public Dictionary<string, NemesisStatsSaveModel> nemesis;

    public UserStatsSaveModel()
    {
        this.totalMatchs = 0;
        this.lifetimeVictories = 0;
        this.lifetimeLoses = 0;
        this.nemesis = new Dictionary<string, NemesisStatsSaveModel>();
    }
}

public class UserStatsService
{
    public int totalMatchs;
    public int lifetimeVictories;
    public int lifetimeLoses;
    public Dictionary<string, NemesisStats> nemesis;

    public UserStatsService()
    {
        this.totalMatchs = 0;
        this.lifetimeVictories = 0;
        this.lifetimeLoses = 0;
        this.nemesis = new Dictionary<string, NemesisStats>();
    }

    public void Load(UserStatsSaveModel stats)
    {
        this.totalMatchs = stats.totalMatchs;
        this.lifetimeVictories = stats.lifetimeVictories;
        this.lifetimeLoses = stats.lifetimeLoses;
        // Clearing first makes Load replace the whole record set rather than merge into it; keys
        // come from a dictionary, so Add meets no duplicates.
        nemesis.Clear();
        foreach (var nem in stats.nemesis)
        {
            var nemesisStats = new NemesisStats();
            nemesisStats.Load(nem.Value);
            nemesis.Add(nem.Key, nemesisStats);
        }
    }

    public UserStatsSaveModel Save()
    {
        // The save model's constructor already creates an empty nemesis dictionary, which the loop
        // below fills.
        var save = new UserStatsSaveModel
        {
            totalMatchs = this.totalMatchs,
            lifetimeVictories = this.lifetimeVictories,
            lifetimeLoses = this.lifetimeLoses
        };

        foreach (var nem in nemesis)
        {
            save.nemesis.Add(nem.Key, nem.Value.Save());
        }

        return save;
    }

    /// <summary>
    /// A null or empty id gets a new record that is never stored, so such rivals never share an
    /// entry. Any other id returns its stored record, or creates and stores one, so changes to the
    /// returned object persist in nemesis and reach the next Save.
    /// </summary>
    public NemesisStats GetNemesisStats(string uniqueId)
    {
        if (string.IsNullOrEmpty(uniqueId))
        {
            return new NemesisStats();
        }

        var nem = nemesis.ContainsKey(uniqueId) ? nemesis[uniqueId] : null;
        if (nem == null)
        {
            nem = new NemesisStats();
            nem.uniqueId = uniqueId;
            nemesis.Add(uniqueId, nem);
        }

        return nem;
    }
}
