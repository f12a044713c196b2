/*
 * Trap that fires its skills once at whatever occupies its cell. Awake reads a dice value from
 * trap configuration and gives it to private copies of the skills. OnEnable subscribes to the
 * owning cell's enter event, and the first entry with a reserver starts SpringTrap. SpringTrap
 * runs the skills, plays animation and sound, waits, then removes and deactivates the trap. The
 * sprung flag is saved to and restored from mementos as the deleted flag.
 */
using System.Collections;
using System.Collections.Generic;
using DataStore;
using DataStore2;
using Extensions;
using UnityEngine;

public class BearTrapBehaviour : MonoBehaviour , Originator<ITrapData>
{
    #region Fields

    private Animator animator;
    public AudioParameters audioParameter = AudioParameters.None;

    public List<Skill> skills = new List<Skill>();

    private InteractiveObject obj;

    private float duration = 1;
    private bool sprung;

    #endregion

    #region Unity

    private void Awake()
    {
        obj = GetComponent<InteractiveObject>();
        if (obj == null)
        {
            Debug.LogError("No interactive object component found!");
        }

        animator = GetComponent<Animator>();
        if (animator == null)
        {
            Debug.LogWarning("No Animator component found!");
        }

        // The config entry is keyed by the prefab name, so the "(Clone)" suffix added to
        // instantiated objects is stripped first.
        Query q = Query.Create("Trap_cnf", name.Replace("(Clone)", string.Empty));
        Dice d = Dice.Parse(Configurations.FindValue<string>(q.Get("base")));
        
        for (int i=0; i<skills.Count; i++)
        {
            if (skills[i] != null)
            {
                // Each skill is copied, so setting dice, actor and target changes only this trap's
                // instance and not the referenced original.
                skills[i] = Instantiate(skills[i]);
                skills[i].dice = d;
            }
        }
    }

    private void OnEnable()
    {
        if (obj.Owner != null) obj.Owner.OnEnter += OnCellEnterListener;
    }

    private void OnDisable()
    {
		if (obj.Owner != null) obj.Owner.OnEnter -= OnCellEnterListener;
    }

    #endregion

    #region Private

    private void OnCellEnterListener(Cell cell)
    {
        if (sprung)
        {
            return;
        }
        
        if (cell.Reserver != null)
        {
            StartCoroutine(SpringTrap(cell.Reserver));
            // Set right after the coroutine starts, so later entries are ignored and the trap
            // fires at most once.
            sprung = true;
        }
    }

    private IEnumerator SpringTrap(GameObject go)
    {
        foreach (var skill in skills)
        {
            skill.actor = gameObject;
            skill.target = go;
            skill.duration = duration;
            skill.Use();
            skill.Init();
            StartCoroutine(skill.Perform());
        }

        if (animator != null)
        {
            animator.Set(AnimationParameters.AttackATrigger);
        }
        if (audioParameter != AudioParameters.None)
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(audioParameter, transform.position);
        }
        
        // The trap stays in the world for duration (1 second) so the skill coroutines can play out
        // before removal and DeInit.
        yield return new WaitForSeconds(duration);

        obj.RemoveFromWorld();

        foreach (var skill in skills)
        {
            skill.DeInit();
        }

        gameObject.SetActive(false);
    }

    #endregion

    #region Memento 

    void Originator<ITrapData>.SetMemento(Memento<ITrapData> memento)
    {
        var state = memento.GetState();
        name = state.name;
        sprung = state.deleted;
    }

    void Originator<ITrapData>.CreateMemento(Memento<ITrapData> memento)
    {
        var state = memento.GetState();
        state.name = name;
        state.deleted = sprung;
        // A sprung trap is saved only as deleted; its cell position is recorded only while it is
        // still live.
        if (!state.deleted)
        {
            state.x = obj.Owner.Col;
            state.y = obj.Owner.Row;
        }

        memento.SetState(state);
    }

    #endregion
}
