/*
 * Defines named global flags that carry optional loose values (a count, a real, a bool, a
 * timestamp and text) and, in the generic forms, one or two lists of associated world objects. A
 * flag can register itself with the current model's GlobalData while it is being constructed. The
 * string-name constructors register it as a custom flag and the CoreFlags constructors as a core
 * flag, so a core name passed as a string with auto-registration is refused. ToString builds a
 * multi-line dump: each association line depends on the runtime type of the first associated
 * object, and the shared value block from GetInfo follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dalrolin.Unity.Entities;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Artifacts;

namespace Assets.Scripts.WorldData.GlobalFlags
{
    public class GlobalFlag
	{
        #region NON-GENERIC PROPERTIES & VARIABLES

        /// <summary>
        /// Set only in the constructors; GlobalData uses it as the registry key.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// This field is only accessed as a convenience
        /// and is meaningless unless used by the caller
        /// in a situation with defined semantics.
        /// </summary>
        public long? Count { get; set; }

        /// <summary>
        /// This field is only accessed as a convenience
        /// and is meaningless unless used by the caller
        /// in a situation with defined semantics.
        /// </summary>
        public float? Real { get; set; }

        /// <summary>
        /// This field is only accessed as a convenience
        /// and is meaningless unless used by the caller
        /// in a situation with defined semantics.
        /// </summary>
        public bool? Boolean { get; set; }

        /// <summary>
        /// This field is only accessed as a convenience
        /// and is meaningless unless used by the caller
        /// in a situation with defined semantics.
        /// </summary>
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// This field is only accessed as a convenience
        /// and is meaningless unless used by the caller
        /// in a situation with defined semantics.
        /// </summary>
        public string Text { get; set; }

        #endregion

        /// <summary>
        /// With autoRegister the flag registers as a custom flag, which throws if the name is
        /// already registered or is the name of a CoreFlags value.
        /// </summary>
        public GlobalFlag(string name, bool autoRegister)
        {
            this.Name = name;
            if (autoRegister)
            {
                this.AutoRegister(false);
            }
        }

        /// <summary>
        /// Stores the enum value's name. Auto-registration takes the core path, which throws if
        /// that name is already present.
        /// </summary>
        public GlobalFlag(GlobalData.CoreFlags name, bool autoRegister = false)
        {
            this.Name = name.ToString();
            if (autoRegister)
            {
                this.AutoRegister(true);
            }
        }

        /// <summary>
        /// Reaches the registry through DomainGameEntity.CurrentModel, so a model must be current
        /// whenever auto-registration is requested.
        /// </summary>
        private void AutoRegister(bool isCore)
        {
            if (isCore)
            {
                DomainGameEntity.CurrentModel.GlobalFlags.RegisterCoreFlag(this);
            }
            else
            {
                DomainGameEntity.CurrentModel.GlobalFlags.Register(this);
            }
        }

        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            output.AppendLine("GLOBAL FLAG: " + this.Name);
            output.AppendLine(this.GetInfo());
            return output.ToString();
        }

        /// <summary>
        /// Each nullable prints NONE when unset and otherwise its value's ToString; for the float
        /// and the DateTime that output follows the current culture. The method is internal so the
        /// generic ToString overrides can append the same block.
        /// </summary>
        internal string GetInfo()
        {
            StringBuilder output = new StringBuilder();
            output.AppendLine("Count: " + (this.Count == null ? "NONE" : this.Count.ToString()));
            output.AppendLine("Real: " + (this.Real == null ? "NONE" : this.Real.ToString()));
            output.AppendLine("Bool: " + (this.Boolean == null ? "NONE" : this.Boolean.ToString()));
            output.AppendLine("Timestamp: " + (this.Timestamp == null ? "NONE" : this.Timestamp.ToString()));
            output.AppendLine("Text: " + (this.Text == null ? "NONE" : this.Text));
            return output.ToString();
        }
    }

    /// <summary>
    /// Flag associated with a list of world objects of type T.
    /// </summary>
    public class GlobalFlag<T> : GlobalFlag where T : WorldData
    {
        public List<T> Associations
        {
            get;
            private set;
        }

        public T Association
        {
            // FirstOrDefault returns null for an empty list, which ToString reports as having no
            // associations.
            get { return this.Associations.FirstOrDefault(); }
        }

        /// <summary>
        /// The base constructor runs first, so with autoRegister the flag is already in the
        /// registry before Associations is assigned. ToList copies the list, so later changes to
        /// the caller's list do not reach the flag.
        /// </summary>
        public GlobalFlag(string name, bool autoRegister, IList<T> associations)
             : base(name, autoRegister)
        {
            this.Associations = associations.ToList();
        }

        public GlobalFlag(GlobalData.CoreFlags name, bool autoRegister, IList<T> associations)
            : base(name, autoRegister)
        {
            this.Associations = associations.ToList();
        }

        /// <summary>
        /// Registers itself as a core flag. With multiple, a flag already registered under the
        /// name is replaced, so an event that can happen more than once may raise it again;
        /// without, a second registration throws.
        /// </summary>
        public GlobalFlag(GlobalData.CoreFlags name, IList<T> associations, bool multiple)
            : base(name, false)
        {
            // Associations are set before registration, because base(name, false) skipped
            // auto-registration.
            this.Associations = associations.ToList();
            var flags = DomainGameEntity.CurrentModel.GlobalFlags;
            if (multiple && flags.FlagExists(name))
            {
                // Example: building a second SCAVENGER_LOCATION flag with multiple set to true
                // deletes the first one and registers the new one. GetFlag then returns the new
                // flag, while code still holding the old one keeps reading its old data.
                flags.DeleteFlag(flags.GetFlag(name));
            }
            flags.RegisterCoreFlag(this);
        }

        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            output.AppendLine("GLOBAL FLAG: " + this.Name + "(" + typeof(T).Name + ")");
            // Only the first association is tested, both for the NONE case and to pick the member
            // that names each entry.
            if (Association == null)
            {
                output.AppendLine("ASSOCIATIONS: NONE");
            }
            else if (Association is Location)
            {
                output.AppendLine("ASSOCIATIONS: " + Associations.Select(x => x as Location).Select(x => x.NameAndCoord).JoinAsString(",", true));
            }
            else if (Association is Partition)
            {
                output.AppendLine("ASSOCIATIONS: " + Associations.Select(x => x as Partition).Select(x => x.NameWithCoord).JoinAsString(",", true));
            }
            else if (Association is AgentWorldData)
            {
                output.AppendLine("ASSOCIATIONS: " + Associations.Select(x => x as AgentWorldData).Select(x => x.Identity.FullName).JoinAsString(",", true));
            }
            else if (Association is ArtifactWorldData)
            {
                output.AppendLine("ASSOCIATIONS: " + Associations.Select(x => x as ArtifactWorldData).Select(x => x.Name).JoinAsString(",", true));
            }
            else
            {
                // Reached when the first association is a WorldData of none of the four listed
                // types.
                output.AppendLine("ASSOCIATIONS: can't parse type");
            }
            
            output.AppendLine(this.GetInfo());
            return output.ToString();
        }
    }

    /// <summary>
    /// Flag associated with two independent lists, one of T1 and one of T2.
    /// </summary>
    public class GlobalFlag<T1, T2> : GlobalFlag 
        where T1 : WorldData
        where T2 : WorldData
    {
        public List<T1> PrimaryAssociations
        {
            get;
            private set;
        }

        public T1 PrimaryAssociation
        {
            get { return this.PrimaryAssociations.FirstOrDefault(); }
        }

        public List<T2> SecondaryAssociations
        {
            get;
            private set;
        }

        public T2 SecondaryAssociation
        {
            get { return this.SecondaryAssociations.FirstOrDefault(); }
        }

        public GlobalFlag(string name, bool autoRegister, IList<T1> primaryAssociations, IList<T2> secondaryAssociations)
             : base(name, autoRegister)
        {
            // Both lists are copied. As in the single-list form, auto-registration in the base
            // constructor happens before they are assigned.
            this.PrimaryAssociations = primaryAssociations.ToList();
            this.SecondaryAssociations = secondaryAssociations.ToList();
        }

        public GlobalFlag(GlobalData.CoreFlags name, bool autoRegister, IList<T1> primaryAssociations, IList<T2> secondaryAssociations)
            : base(name, autoRegister)
        {
            this.PrimaryAssociations = primaryAssociations.ToList();
            this.SecondaryAssociations = secondaryAssociations.ToList();
        }

        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            output.AppendLine("GLOBAL FLAG: " + this.Name + "(" + typeof(T1).Name + ", " + typeof(T2).Name + ")");
            // Each list gets its own line under the same rules as GlobalFlag<T>.ToString, decided
            // by its own first element, so an empty primary list does not stop the secondary list
            // from printing.
            if (PrimaryAssociation == null)
            {
                output.AppendLine("PRIMARY ASSOCIATIONS: NONE");
            }
            else if (PrimaryAssociation is Location)
            {
                output.AppendLine("PRIMARY ASSOCIATIONS: " + PrimaryAssociations.Select(x => x as Location).Select(x => x.NameAndCoord).JoinAsString(",", true));
            }
            else if (PrimaryAssociation is Partition)
            {
                output.AppendLine("PRIMARY ASSOCIATIONS: " + PrimaryAssociations.Select(x => x as Partition).Select(x => x.NameWithCoord).JoinAsString(",", true));
            }
            else if (PrimaryAssociation is AgentWorldData)
            {
                output.AppendLine("PRIMARY ASSOCIATIONS: " + PrimaryAssociations.Select(x => x as AgentWorldData).Select(x => x.Identity.FullName).JoinAsString(",", true));
            }
            else if (PrimaryAssociation is ArtifactWorldData)
            {
                output.AppendLine("PRIMARY ASSOCIATIONS: " + PrimaryAssociations.Select(x => x as ArtifactWorldData).Select(x => x.Name).JoinAsString(",", true));
            }
            else
            {
                output.AppendLine("PRIMARY ASSOCIATIONS: can't parse type");
            }

            if (SecondaryAssociation == null)
            {
                output.AppendLine("SECONDARY ASSOCIATIONS: NONE");
            }
            else if (SecondaryAssociation is Location)
            {
                output.AppendLine("SECONDARY ASSOCIATIONS: " + SecondaryAssociations.Select(x => x as Location).Select(x => x.NameAndCoord).JoinAsString(",", true));
            }
            else if (SecondaryAssociation is Partition)
            {
                output.AppendLine("SECONDARY ASSOCIATIONS: " + SecondaryAssociations.Select(x => x as Partition).Select(x => x.NameWithCoord).JoinAsString(",", true));
            }
            else if (SecondaryAssociation is AgentWorldData)
            {
                output.AppendLine("SECONDARY ASSOCIATIONS: " + SecondaryAssociations.Select(x => x as AgentWorldData).Select(x => x.Identity.FullName).JoinAsString(",", true));
            }
            else if (SecondaryAssociation is ArtifactWorldData)
            {
                output.AppendLine("SECONDARY ASSOCIATIONS: " + SecondaryAssociations.Select(x => x as ArtifactWorldData).Select(x => x.Name).JoinAsString(",", true));
            }
            else
            {
                output.AppendLine("SECONDARY ASSOCIATIONS: can't parse type");
            }

            output.AppendLine(this.GetInfo());
            return output.ToString();
        }
    }
}
