/*
 * Serializable patch notes: a plain-text body plus a list of per-build entries, each pairing note
 * text with a BuildVersion. The getters hand back the stored references directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PatchNotes
{
    [SerializeField]
    string text;
    [SerializeField]
    List<BuildNotes> builds;
    public string GetPlainText() { return text; } 

    public List<BuildNotes> GetBuildNotes() { return builds; }

    [Serializable]
    public sealed class BuildNotes
    {
        [SerializeField]
        string notes;
        [SerializeField]
        BuildVersion buildVersion;

        public string GetNotes() { return notes; }

        public BuildVersion GetBuildVersion() { return buildVersion; }
    }
    
}
