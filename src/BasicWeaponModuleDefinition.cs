/*
 * Weapon module definition read from XML that adds attack prerequisites, a salvo reference and
 * target sorting criteria to the base module definition. After deserialization, each criterion
 * builds its value scores. The criteria then both filter targets, with every criterion required to
 * accept, and score them, with the scores summed. A null prerequisite or criteria array imposes no
 * restriction, and a null criteria array scores 0.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

[XmlRoot("BasicWeaponModule")]
[XmlType("BasicWeaponModule")]
public class BasicWeaponModuleDefinition : BasicModuleDefinition, IWeaponTargetSortingCriterionHolder
{
  #region Constants
  /// <summary>
  /// The simulation class this weapon definition requests instead of the generic module class.
  /// </summary>
  private static StaticString requestedSimulationClass = new StaticString("ClassBasicModuleWeapon");
  #endregion

  #region Constructors
  public BasicWeaponModuleDefinition()
  {
  }
  #endregion

  #region Properties
  [XmlIgnore]
  public override StaticString RequestedSimulationClass { get { return requestedSimulationClass; } }

  [XmlElement(Type = typeof(PathPrerequisite), ElementName = "AttackPathPrerequisite")]
  [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "AttackInterpreterPrerequisite")]
  [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "AttackTechnologyPrerequisite")]
  public Prerequisite[] AttackPrerequisites { get; private set; }

  [XmlElement(Type = typeof(XmlNamedReference), ElementName = "SalvoReference")]
  public XmlNamedReference SalvoReference { get; private set; }

  /// <summary>
  /// Get the target sorting criteria defined in this weapon definition (used later to score battle action targets).
  /// </summary>
  [XmlElement(Type = typeof(WeaponTargetSortingCriterionDefinition), ElementName = "TargetSortingCriterion")]
  [XmlElement(Type = typeof(WeaponTargetSortingCriterionDefinition_PropertyMultiplier), ElementName = "TargetSortingCriterion_PropertyMultiplier")]
  public WeaponTargetSortingCriterionDefinition[] TargetSortingCriteria { get; private set; }
  #endregion

  #region Methods
  public override void PostDeserialization()
  {
    base.PostDeserialization();

    // Runs after the base post-processing, so value scores exist before criteria are asked to
    // validate or score targets.
    this.InitTargetSortingCriteria();
  }

  /// <summary>
  /// Stops at the first failing prerequisite. Both a null array and an empty one pass.
  /// </summary>
  public bool CheckAttackPrerequisites(PrerequisiteContext context)
  {
    if (this.AttackPrerequisites == null)
      return true;

    for (int i = 0; i < this.AttackPrerequisites.Length; i++)
      if (this.AttackPrerequisites[i].Check(context) == false)
        return false;

    return true;
  }

  public SalvoDefinition GetSalvoDefinition()
  {
    if (this.SalvoReference == null)
    {
      // A missing salvo reference throws instead of returning null.
      throw new ArgumentNullException("SalvoReference");
    }

    SalvoDefinition data = null;
    XmlNamedReference.GetInstanceFromXmlReference(this.SalvoReference, ref data);
    return data;
  }

  public bool IsTargetValid(IBattleSimulationTarget target)
  {
    // No criteria means any target is valid. Every criterion must accept the
    // target.
    if (this.TargetSortingCriteria == null)
      return true;

    for (int i = 0; i < this.TargetSortingCriteria.Length; i++)
    {
      if (!this.TargetSortingCriteria[i].IsTargetValid(target))
        return false;
    }

    return true;
  }

  /// <summary>
  /// Returns the modifier of the first criterion whose Name matches, or 0 when there are no
  /// criteria or none match. If two criteria share a name, only the first is asked.
  /// </summary>
  public float GetTargetSortingCriterionModifierValue(StaticString criterionName, StaticString scoreModifierName)
  {
    if (this.TargetSortingCriteria == null)
      return 0;

    float value = 0;
    for (int i = 0; i < this.TargetSortingCriteria.Length; i++)
    {
      if (this.TargetSortingCriteria[i].Name != criterionName)
        continue;

      // Simply return the first found criterion with corresponding name
      return this.TargetSortingCriteria[i].GetModifierValue(scoreModifierName);
    }

    return value;
  }

  /// <summary>
  /// Compute the 'target interest' score for this weapon on the given target.
  /// </summary>
  public float ComputeTargetScore(IBattleSimulationTarget target, List<IWeaponTargetSortingCriterionHolder> sortingCriterionMultipliers, StringBuilder debugBuilder = null)
  {
    if (this.TargetSortingCriteria == null)
      return 0;

    float value = 0;
    // Adds up every criterion's score: criteria scoring 2 and 3.5 give 5.5. debugBuilder is passed
    // through unchanged to each criterion.
    for (int i = 0; i < this.TargetSortingCriteria.Length; i++)
      value += this.TargetSortingCriteria[i].GetTargetScore(target, sortingCriterionMultipliers, debugBuilder);

    return value;
  }
  #endregion

  #region Private methods
  private void InitTargetSortingCriteria()
  {
    if (this.TargetSortingCriteria == null)
    {
      return;
    }

    for (int i = 0; i < this.TargetSortingCriteria.Length; i++)
    {
      this.TargetSortingCriteria[i].BuildValueScores();
    }
  }
  #endregion
}
