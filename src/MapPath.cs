/*
 * Turns a section position on the map into a world point on that section's train path. A
 * SectionPos names the section, which of its paths to use, and a travel state that sets the
 * distance along the path. That distance is 0 when entering, the centre offset while visiting, and
 * 1 when leaving or in any other state.
 */
using System.Collections.Generic;
using PathCreation;
using UnityEngine;

public class MapPath : MonoBehaviour
{
    private List<MapSection> sections;

    public void Initialize(List<MapSection> mapSections)
    {
        sections = mapSections;
    }

    public Vector3 GetPosition(SectionPos point)
    {
        return GetPosition(point, GetDistanceAlongPath(point));
    }
    
    public Vector3 GetPosition(SectionPos point, float distanceAlongPath)
    {
        var path = GetPath(point);
        // EndOfPathInstruction.Stop holds distances past the end of the path at its end point.
        var result = path.path.GetPoint(distanceAlongPath, EndOfPathInstruction.Stop);
        return path.transform.TransformPoint(result);
    }

    public PathCreator GetPath(SectionPos point)
    {
        int section = point.section;
        // Out-of-range sections are clamped, so -2 uses the first section and an index past the
        // end uses the last.
        if (!CoreUtil.INRANGE(section, 0, sections.Count - 1))
        {
            section = Mathf.Clamp(section, 0, sections.Count - 1);
        }
        
        return sections[section].GetTrainPath(point.pathIndex);
    }

    public float GetDistanceAlongPath(SectionPos point)
    {
        switch (point.travelState)
        {
            case TravelState.Entering: 
                return 0;
            case TravelState.Visiting: 
                return point.centerOffset;
            case TravelState.Leaving: 
            default:
                return 1;
        }
    }

    public enum TravelState
    {
        Entering,
        Visiting,
        Leaving
    }

    public struct SectionPos
    {
        public int section;
        public TravelState travelState;
        public int pathIndex;
        public float centerOffset;
        

        public SectionPos(int section, TravelState travelState = TravelState.Visiting, int pathIndex = 0, float centerOffset = 0.5f)
        {
            this.section = section;
            this.travelState = travelState;
            this.pathIndex = pathIndex;
            this.centerOffset = centerOffset;
        }

        public bool Equals(SectionPos other)
        {
            // Two positions in the Leaving state match even on different paths, since atBattle
            // skips the pathIndex check; centerOffset is never compared.
            return other.section == section
                   && other.travelState == travelState
                   && (other.pathIndex == pathIndex || atBattle);
        }

        public bool atBattle => travelState == TravelState.Leaving;
        public void SetCenterOffset(float offset)
        {
            centerOffset = offset;
        }
    }
}
