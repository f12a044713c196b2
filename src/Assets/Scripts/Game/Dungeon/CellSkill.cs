/*
 * Runs skills as coroutines and records which cell each running skill belongs to. A skill can
 * optionally replace one already running on the same cell. Each skill is removed from the record
 * when its routine ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CellSkill : MonoBehaviour
{
    Dictionary<Skill, Cell> skills = new Dictionary<Skill, Cell>();

    public void PerformSkill(Cell cell, Skill skill, bool unique)
    {
        if (unique)
        {
            // When no entry matches, FirstOrDefault returns a default pair whose Key is null, so
            // the check below skips stopping.
            KeyValuePair < Skill, Cell> existing =  skills.FirstOrDefault(s => s.Value == cell);
            if (existing.Key != null)
            {
                existing.Key.stop.Stop();
            }
        }

        // Dictionary.Add throws if this skill instance is already running, so one instance cannot
        // run twice at once.
        skills.Add(skill, cell);
        StartCoroutine(SkillRoutine(skill));
    }

    IEnumerator SkillRoutine(Skill skill)
    {
        skill.Init();
        // Waits for the whole Perform coroutine before DeInit runs and the entry is dropped.
        yield return StartCoroutine(skill.Perform());
        skill.DeInit();

        skills.Remove(skill);
    }
}
