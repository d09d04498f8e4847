/*
 * Drives a character's basic punch: one hand image slides from its rest position out to the arrow
 * image and back, and for a double punch the other hand travels alongside it. Attack arms the
 * swing and computes the leg speeds. onUpdate advances a Running swing each frame through the
 * outbound and return legs, then moves it to Delay, or straight to Ready while a skill-speed buff
 * lasts. OnCollision2D ends the outbound leg on the first hit and handles the damage, combo,
 * experience and knockout bookkeeping. Cancel returns the skill to Ready with both hands hidden at
 * home.
 */
using UnityEngine;
using UnityEngine.UI;

using Telvelix;
using Telvelix.Characters;

[RequireComponent(typeof(TelvelixTransform))]
public class NormalSkill : TelvelixSkill
{
    #region fields

    /// <summary>
    /// Selects which hand image belongs to this skill; the other hand is only moved during double
    /// punches.
    /// </summary>
    public bool IsHandLeft;

    [Space(5f), Inspector("Sounds")]
    public AudioSource slideSound;
    [Inspector("Sounds")]
    public AudioSource punchSound;
    [Inspector("Sounds")]
    public AudioSource powSound;
    [Inspector("Sounds")]
    public AudioSource knockOutSound;

    /// <summary>
    /// Durations of the outbound and return legs. Attack divides the slide distance by these to get
    /// speeds, so a zero duration gives an infinite float speed.
    /// </summary>
    public float totalStartSecond = 0.3f;
    public float totalRestoreSeconds = 0.2f;

    #endregion

    #region private member

    /// <summary>
    /// True on the outbound leg toward the arrow and false on the way back; collision damage
    /// applies only while it is true.
    /// </summary>
    private bool starting;
    /// <summary>
    /// Rest position captured in onStart and used only to measure the slide distance in Attack.
    /// </summary>
    private Vector3 normalPos;
    private float startSpeed;
    private float restoreSpeed;

    /// <summary>
    /// Whether the current swing uses both hands; it is copied from the character in Attack and
    /// cleared when the return leg finishes.
    /// </summary>
    public bool isDouble = false;

    #endregion

    #region accessors

    public static Vector3 NORMAL_SKILL_DESTINATION = new Vector3(0f, 100f, 0f);
    /// <summary>
    /// Base hit damage, doubled to 100 for a double punch.
    /// </summary>
    public static float NORMAL_SKILL_DAMAGE = 50f;

    public Image currentHandImage { get { return IsHandLeft ? Character.LeftHandImage : Character.RightHandImage; } }
    public Image otherHandImage { get { return IsHandLeft ? Character.RightHandImage : Character.LeftHandImage; } }
    public new Character Character { get { return base.Character as Character; } }

    #endregion

    #region implements TelvelixSkill

    protected override void onStart()
    {
        base.onStart();

        // Without a character or an arrow image, onStart leaves the rest position, delay, state
        // and volumes unset.
        if (!Character) return;
        if (!Character.ArrowImage) return;

        // Uses the transform's move object when one is set, otherwise this object.
        normalPos = (telvelixTransform.MoveObject ? telvelixTransform.MoveObject : gameObject).transform.localPosition;

        DelaySecond = 0.5f;
        State = TelvelixSkillState.Ready;

        if (currentHandImage) currentHandImage.enabled = false;

        // Another character's swing sounds play at 35% volume; the main character's play at full
        // volume.
        TelvelixComponent.SetVolume(slideSound, Character.IsMainCharacter ? 1f : 0.35f);
        TelvelixComponent.SetVolume(punchSound, Character.IsMainCharacter ? 1f : 0.35f);
    }

    public override bool Attack(TelvelixCharacter[] targets)
    {
        // base.Attack decides whether the skill may fire; when it returns false nothing is
        // started.
        if (!base.Attack(targets)) return false;

        TelvelixComponent.Play(slideSound);

        var distance = (Character.ArrowImage.rectTransform.localPosition - normalPos).magnitude;

        // Speeds are in units per second. With the default durations, a distance of 120 gives 400
        // outbound (120/0.3) and 600 on the return (120/0.2).
        startSpeed = distance / totalStartSecond;
        restoreSpeed = distance / totalRestoreSeconds;
        starting = true;

        // The character's double-hand flag is consumed here, so it powers only this one swing.
        isDouble = Character.IsDoubleHand;

        currentHandImage.enabled = true;

        if (isDouble)
        {
            Character.IsDoubleHand = false;

            otherHandImage.enabled = true;
            // The other hand's circle collider is enabled only for this swing and is switched off
            // again on the first hit.
            otherHandImage.GetComponent<CircleCollider2D>().enabled = true;
        }

        // A skill-speed buff doubles both speeds, so 400 becomes 800; one buff charge is spent
        // when the return leg ends.
        if (Character.BuffSkillSpeed > 0)
        {
            startSpeed *= 2;
            restoreSpeed *= 2;
        }

        return true;
    }


    protected override void onUpdate()
    {
        switch (State)
        {
            case TelvelixSkillState.Block:
                break;
            case TelvelixSkillState.Ready:
                break;
            case TelvelixSkillState.Running:
                if (Character.IsDeath)
                {
                    Cancel();
                    return;
                }

                var speed = starting ? startSpeed : restoreSpeed;
                var destination = Vector3.zero;
                // With both hands out, each hand is shifted 8 units from the arrow in opposite
                // directions, so the left hand lands at x−8 and the right hand at x+8.
                var offsetX = 8f;

                if (starting)
                {
                    destination = Character.ArrowImage.rectTransform.localPosition;

                    if (isDouble)
                        destination.x += IsHandLeft ? -offsetX : offsetX;
                }
                else
                {
                    destination = IsHandLeft ? Character.characterClass.HandLeftPositon : Character.characterClass.HandRightPositon;
                }

                telvelixTransform.MoveTo(destination, speed);

                if (isDouble)
                {
                    var destination2 = Vector3.zero;

                    if (starting)
                    {
                        destination2 = Character.ArrowImage.rectTransform.localPosition;

                        if (isDouble)
                            destination2.x += !IsHandLeft ? -offsetX : offsetX;
                    }
                    else
                    {
                        destination2 = IsHandLeft ? Character.characterClass.HandRightPositon : Character.characterClass.HandLeftPositon;
                    }

                    // The other hand moves by speed times frame time, while this hand goes through
                    // telvelixTransform.MoveTo.
                    TelvelixMath.MoveTo(otherHandImage.gameObject, destination2, speed * Time.deltaTime);
                }

                // Completion is judged only by this skill's own hand coming within 0.001 of its
                // target; until then the frame ends here.
                if (Vector3.Distance(telvelixTransform.MoveObject.transform.localPosition, destination) > 0.001f) return;

                if (starting)
                {
                    starting = false;
                    // The outbound leg reached the arrow without a hit, so the collider goes off
                    // and comboChecker becomes -1, which marks the combo as broken.
                    collider2D.enabled = false;

                    Character.comboChecker = -1;
                }
                else
                {
                    isDouble = false;

                    currentHandImage.enabled = false;

                    // If the peeked ready skill is a NormalSkill, its hand is shown so the next
                    // swing has a visible hand.
                    var nextReadySkill = Character.Skills.PeekSkillReady() as NormalSkill;
                    if (nextReadySkill) nextReadySkill.currentHandImage.enabled = true;

                    if (Character.BuffSkillSpeed > 0)
                    {
                        Character.BuffSkillSpeed--;

                        State = TelvelixSkillState.Ready;
                    }
                    else
                        State = TelvelixSkillState.Delay;
                }
                break;
            case TelvelixSkillState.Delay:
                if (Character.IsDeath)
                {
                    Cancel();
                    return;
                }

                // Another attack is allowed once DelaySecond (0.5 s from onStart) has passed since
                // the last state change.
                if (LastStateChangedDelta >= DelaySecond)
                {
                    State = TelvelixSkillState.Ready;
                }
                break;
        }
    }
    /// <summary>
    /// Always reports true; both hands are hidden and put back at their class positions for their
    /// side.
    /// </summary>
    public override bool Cancel()
    {
        State = TelvelixSkillState.Ready;
        currentHandImage.enabled = false;
        otherHandImage.enabled = false;

        if (IsHandLeft)
        {
            transform.localPosition = Character.characterClass.HandLeftPositon;
            otherHandImage.gameObject.transform.localPosition = Character.characterClass.HandRightPositon;
        }
        else
        {
            transform.localPosition = Character.characterClass.HandRightPositon;
            otherHandImage.gameObject.transform.localPosition = Character.characterClass.HandLeftPositon;
        }

        return true;
    }

    #endregion

    #region implements MBCollision2D

    public override void OnCollision2D(TelvelixCharacter otherPlayer, Collision2DEventArgs collision)
    {
        // A hit counts only on the outbound leg of a running swing, on collision entry, and
        // against a character other than the owner. Clearing starting and the collider means one
        // swing deals damage once.
        if (otherPlayer && otherPlayer != Character
            && State == TelvelixSkillState.Running
            && starting && collision.State == TelvelixColliderState.Enter)
        {
            starting = false;
            TelvelixComponent.SetActive(collider2D, false);

            if (isDouble)
                otherHandImage.GetComponent<CircleCollider2D>().enabled = false;

            TelvelixComponent.Play(punchSound);

            if (!otherPlayer.IsDeath)
            {
                var oP = otherPlayer as Character;
                var damage = NORMAL_SKILL_DAMAGE;

                if (isDouble)
                    damage *= 2;

                otherPlayer.Heart -= damage;
                oP.LastOtherAttackTime = Time.realtimeSinceStartup;

                if (otherPlayer.IsDeath)
                {
                    // comboChecker -1 means broken, so a knockout restarts the count at 0, and
                    // each further knockout adds one. Over three knockouts the value goes -1, 0,
                    // 1, 2, so the achievement and the main-character combo hook see values from 1
                    // up.
                    if (Character.comboChecker == -1)
                    {
                        Character.comboChecker = 0;
                    }
                    else if (Character.comboChecker >= 0)
                    {
                        Character.comboChecker++;
                        Character.Achievement.Combo = Character.comboChecker;

                        if (Character.IsMainCharacter)
                            Game.Instance.OnCombo();
                    }

                    // Experience gain is 5 plus the level gap. Knocking out a level 7 from level 4
                    // gives 5+7−4 = 8; against much lower levels the gain can be zero or negative.
                    Character.Exp += 5f + otherPlayer.Level - Character.Level;
                    Character.Achievement.Knockout++;
                    Character.onAchievementChanged();

                    Game.AddTopList(Character);
                    Game.AddTopList(oP);
                }
                else
                {
                    // A hit that does not knock out shows the pow animation on the target and
                    // breaks the combo.
                    oP.PowAnimator.gameObject.SetActive(true);

                    Character.comboChecker = -1;
                }
            }



        }
    }

    #endregion
}
