/*
 * Exposes the variables and enums held in an MpsVariableStore of a page, a project or the root
 * project, and converts between the stored MpsVariable and the flat ProjectVariable. Each
 * conversion goes through an IVariableAccessor chosen by the variable's AseValueType from an
 * Autofac IIndex. Variables whose type has no registered accessor are skipped without error.
 * BaseVariableAccessor maps the shared fields and flags, and each subclass converts only the value
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Autofac.Builder;
using Autofac.Features.Indexed;
using DataManager;
using PelteMex.Atom;
using PelteMex.AseAtom;
using PelteMex.AseCore;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Engine;
using PelteMex.Rubicon.Activities.Variables;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace PelteMex.Rubicon.Activities
{
	/// <summary>
	/// The constructor copies type, enum name and range from the engine constraint; Enum stays null
	/// unless an accessor fills it, as DropListVariableAccessor does.
	/// </summary>
	public class Constraint
	{
		public AseVarConstraintType Type { get; set; }
		public string EnumName { get; set; }
		public string[] Enum { get; set; }
		public int MinValue { get; set; }
		public int MaxValue { get; set; }

		public Constraint() { }

		public Constraint(AseVarConstraint constraint)
		{
			Type = constraint.Type;
			EnumName = constraint.EnumName;
			MinValue = constraint.MinValue;
			MaxValue = constraint.MaxValue;
		}
	}

	/// <summary>
	/// Value and InitialValue hold whatever the type's accessor produces, such as a bool, Color,
	/// DateTime, string or AtomFont.
	/// </summary>
	public class ProjectVariable
	{
		public string Name { get; set; }
		public string Prompt { get; set; }
		public string Description { get; set; }
		public AseValueType Type { get; set; }
		public object Value { get; set; }
		public object InitialValue { get; set; }
		public int OrderIndex { get; set; }
		public bool ShowInSetup { get; set; }
		public bool AllowAddRemove { get; set; }
		public Constraint Constraint { get; set; }
		public bool SaveToUser { get; set; }
	}

	public class ProjectVariableEnumValue
	{
		public string ValueText { get; set; }
		public string LocalizedText { get; set; }

		public ProjectVariableEnumValue() { }

		public ProjectVariableEnumValue(string valueText, string localizedText)
		{
			ValueText = valueText;
			LocalizedText = localizedText;
		}
	}

	public class ProjectVariableEnum
	{
		public string Name { get; set; }
		public List<ProjectVariableEnumValue> Values { get; set; }

		public ProjectVariableEnum() { }

		public ProjectVariableEnum(string name, List<ProjectVariableEnumValue> values)
		{
			Name = name;
			Values = values;
		}
	}

	[RubiconObjectProxyable]
	public class ProjectVariableInterface
	{
		/// <summary>
		/// Keyed by value type; a type with no entry makes GetAccessor return null, and the caller
		/// then skips that variable.
		/// </summary>
		private readonly IIndex<AseValueType, IVariableAccessor> _accessors;
		private readonly MpsManager _manager;
		private readonly IAtomLookup _atomLookup;
		private readonly MpsContext _projectContext;

		public ProjectVariableInterface(MpsManager manager, IAtomLookup atomLookup, MpsContext projectContext, IIndex<AseValueType, IVariableAccessor> accessors)
		{
			_accessors = accessors;
			_manager = manager;
			_atomLookup = atomLookup;
			_projectContext = projectContext;
		}

		public bool HasSetupVariables()
		{
			return _manager.RootProject.HasSetupVariables();
		}

		/// <summary>
		/// Gets all project variables available for the given atom, including those defined for the current page and for its parent project
		/// This can be used to determine what a 'DynamicVariable' could resolve to, but you should not rely on always finding the variable.
		/// For example, if you choose to (fairly uncommonly) "Set Project Context" to a different project, the page being shown may be from the
		/// original(host) project, and attempt to set the variable will still fails at runtime.
		///
		/// This method cannot 'know' this, it only returns the variables available inside the current host project and page.
		/// </summary>
		/// <param name="atomId">Atom to get variables for.</param>
		/// <returns>List of variable names.</returns>
		public List<string> GetProjectVariablesForAtom(string atomId)
		{
			// The set removes duplicates, so a name defined on both the page and a parent project
			// appears once; the order of the returned list is not defined.
			HashSet<string> list = new HashSet<string>();

			Atom.Atom atom = _atomLookup.FindAtomById(atomId);
			// An unknown atom id yields an empty list rather than an error.
			if (atom is not null)
			{
				Page page = atom.PageOf();
				// The type string nameof(Page) is "Page", which is the value GetVariableStore
				// checks for.
				var pageVars = GetProjectVariables(nameof(Page), page.PageId).Select(x => x.Name);
				list.UnionWith(pageVars);

				// Walks from the page's project up through FirstParent until it reaches null;
				// folders of other record types are passed through without adding variables.
				for (DataFolder project = _projectContext.GetProject(page.PageRecord.ProjectId); project is not null; project = project.FirstParent)
				{
					if (project.RecordType == DataRecordType.Project)
					{
						var projectVars = GetProjectVariables("Project", project.RecordID).Select(x => x.Name);
						list.UnionWith(projectVars);
					}
				}
			}

			return list.ToList();
		}

		/// <summary>
		/// The type "Page" or "Project" picks that store by id; any other string reads the root
		/// project's store.
		/// </summary>
		public List<ProjectVariable> GetProjectVariables(string type, int id)
		{
			MpsVariableStore variableStore = GetVariableStore(type, id);

			List<ProjectVariable> list = new List<ProjectVariable>();
			foreach (MpsVariable item in variableStore)
			{
				IVariableAccessor accessor = GetAccessor(item.Type);
				if (accessor != null)
				{
					list.Add(accessor.ToProjectVariable(item, _projectContext));
				}
			}
			return list;
		}

		/// <summary>
		/// Only the initial value of each incoming variable is written, looked up by name; the
		/// other fields of the converted variable are discarded.
		/// </summary>
		public void UpdateInitialValues(string type, int id, List<ProjectVariable> vars)
		{
			MpsVariableStore variableStore = GetVariableStore(type, id);

			foreach (ProjectVariable item in vars)
			{
				IVariableAccessor accessor = GetAccessor(item.Type);
				if (accessor != null)
				{
					MpsVariable projectVariable = accessor.ToMpsVariable(item, _projectContext);
					variableStore.SetInitialValue(projectVariable.Name, projectVariable.InitialValue);
				}
			}

			// Persists once after all initial values are set rather than once per variable.
			variableStore.SaveDataAndRereference();
		}

		/// <summary>
		/// Hands the whole converted list to the store in one call and returns its result; unlike
		/// the two other write methods, no SaveDataAndRereference call is made here.
		/// </summary>
		public bool SetProjectVariables(string type, int id, List<ProjectVariable> vars)
		{
			MpsVariableStore variableStore = GetVariableStore(type, id);

			List<MpsVariable> list = new List<MpsVariable>();
			foreach (ProjectVariable item in vars)
			{
				IVariableAccessor accessor = GetAccessor(item.Type);
				if (accessor != null)
				{
					MpsVariable mpsVariable = accessor.ToMpsVariable(item, _projectContext);
					list.Add(mpsVariable);
				}
			}

			return variableStore.SetVariables(list);
		}

		public List<ProjectVariableEnum> GetEnums()
		{
			// Enums are read only from the root project's store, whatever page or project a
			// variable lives in.
			Dictionary<string, AseEnum> enums = _manager.RootProject.VariableStore.Enums;

			List<ProjectVariableEnum> list = new List<ProjectVariableEnum>();
			foreach (var item in enums)
			{
				List<ProjectVariableEnumValue> enumValues = item.Value.Select(aseEnum => new ProjectVariableEnumValue(aseEnum.ValueText, aseEnum.LocalizedText)).ToList();
				list.Add(new ProjectVariableEnum(item.Key, enumValues));
			}

			return list;
		}

		public bool SetEnums(List<ProjectVariableEnum> enums)
		{
			MpsVariableStore variableStore = _manager.RootProject.VariableStore;
			// Clearing first means any enum missing from the input is removed, and an empty list
			// removes them all; if a name appears twice, the later entry wins.
			variableStore.Enums.Clear();
			foreach (ProjectVariableEnum item in enums)
			{
				var aseEnumValues = item.Values.Select(v => new AseEnumLocalizedValuePair(v.ValueText, v.LocalizedText)).ToList();
				variableStore.Enums[item.Name] = new AseEnum(item.Name, aseEnumValues);
			}

			return variableStore.SaveDataAndRereference();
		}

		/// <summary>
		/// The type strings are matched case-sensitively, and any other value falls back to the
		/// root store with the id ignored, so ("Template", 7) returns the root store.
		/// </summary>
		private MpsVariableStore GetVariableStore(string type, int id)
		{
			if (type == nameof(Page))
			{
				return _projectContext.GetPage(id).VariableStore;
			}
			else if (type == "Project")
			{
				return _projectContext.GetProject(id).VariableStore;
			}
			else
			{
				return _manager.RootProject.VariableStore;
			}
		}

		private IVariableAccessor GetAccessor(AseValueType type)
		{
			if (_accessors.TryGetValue(type, out var accessor))
			{
				return accessor;
			}
			return null;
		}
	}
}

namespace PelteMex.Rubicon.Activities.Variables
{
	public abstract class BaseVariableAccessor : IVariableAccessor
	{
		protected readonly IRendererValueConverter _converter;

		public BaseVariableAccessor(IRendererValueConverter converter)
		{
			_converter = converter;
		}

		/// <summary>
		/// The constraint is resolved first because each value conversion receives it; null current
		/// or initial values stay null without calling the subclass.
		/// </summary>
		public ProjectVariable ToProjectVariable(MpsVariable var, MpsContext projectContext)
		{
			var constraint = GetConstraint(var.Constraint, projectContext.RootProject);

			return new ProjectVariable()
			{
				Name = var.Name,
				Prompt = var.Prompt,
				Description = var.Description,
				Type = var.Type,
				Value = var.CurrentValue == null ? null : ToProjectVariableValue(var.CurrentValue, constraint, projectContext),
				InitialValue = var.InitialValue == null ? null : ToProjectVariableValue(var.InitialValue, constraint, projectContext),
				OrderIndex = var.OrderIndex,
				ShowInSetup = var.HasFlag(MpsVarFlags.ShowInSetup),
				AllowAddRemove = var.HasFlag(MpsVarFlags.UserGroupVar),
				Constraint = constraint,
				SaveToUser = var.HasFlag(MpsVarFlags.SaveToUser)
			};
		}

		public abstract object ToProjectVariableValue(AseVariable var, Constraint constraint, MpsContext projectContext);

		public virtual MpsVariable ToMpsVariable(ProjectVariable projectVariable, MpsContext projectContext)
		{
			// Flags start from a new MpsVariable and are only ever OR-ed in, so a false boolean
			// leaves its flag unset.
			MpsVariable returnVar = new MpsVariable();

			returnVar.Name = projectVariable.Name;
			returnVar.Prompt = projectVariable.Prompt;
			returnVar.Description = projectVariable.Description;
			returnVar.Type = projectVariable.Type;
			returnVar.CurrentValue = projectVariable.Value == null ? null:ToAseVariable(projectVariable.Value, projectContext);
			returnVar.InitialValue = projectVariable.InitialValue == null ? null : ToAseVariable(projectVariable.InitialValue, projectContext);
			returnVar.OrderIndex = projectVariable.OrderIndex;
			if (projectVariable.AllowAddRemove)
			{
				returnVar.Flags |= MpsVarFlags.UserGroupVar;
			}
			if (projectVariable.ShowInSetup)
			{
				returnVar.Flags |= MpsVarFlags.ShowInSetup;
			}
			if (projectVariable.SaveToUser)
			{
				returnVar.Flags |= MpsVarFlags.SaveToUser;
			}
			// The constraint is copied field by field; the Enum array filled on read is not
			// carried back, only EnumName.
			if (projectVariable.Constraint != null)
			{
				AseVarConstraint constraint = new AseVarConstraint();
				constraint.Type = projectVariable.Constraint.Type;
				constraint.EnumName = projectVariable.Constraint.EnumName;
				constraint.MinValue = projectVariable.Constraint.MinValue;
				constraint.MaxValue = projectVariable.Constraint.MaxValue;
				returnVar.Constraint = constraint;
			}
			return returnVar;
		}

		public abstract AseVariable ToAseVariable(object var, MpsContext projectContext);

		/// <summary>
		/// The default returns null, so only accessors that override this expose a constraint to
		/// callers.
		/// </summary>
		public virtual Constraint GetConstraint(AseVarConstraint constraint, MpsProject project)
		{
			return null;
		}
	}

	public class BooleanVariableAccessor : BaseVariableAccessor
	{
		public BooleanVariableAccessor(IRendererValueConverter converter) : base(converter) { }

		public override object ToProjectVariableValue(AseVariable var, Constraint constraint, MpsContext projectContext)
		{
			if (var is null) return null;
			// The raw stored value is passed through unchanged in both directions.
			return var.Value;
		}

		public override AseVariable ToAseVariable(object var, MpsContext projectContext)
		{
			return new AseSingleVar(var);
		}
	}

	public class ColorVariableAccessor : BaseVariableAccessor
	{
		public ColorVariableAccessor(IRendererValueConverter converter) : base(converter) { }

		public override object ToProjectVariableValue(AseVariable var, Constraint constraint, MpsContext projectContext)
		{
			// A missing value reads as Color.Transparent rather than null.
			if (var is null || var.Value is null) return Color.Transparent;
			return ((AseColor)var.Value)._color;
		}

		public override AseVariable ToAseVariable(object var, MpsContext projectContext)
		{
			var color = _converter.ConvertTo<Color>(var);
			return new AseSingleVar(new AseColor(color));
		}
	}

	public class DateTimeVariableAccessor : BaseVariableAccessor
	{
		public DateTimeVariableAccessor(IRendererValueConverter converter) : base(converter) { }

		public override object ToProjectVariableValue(AseVariable var, Constraint constraint, MpsContext projectContext)
		{
			// The stored value is cast to AseDateTime and its wrapped DateTime is returned.
			return ((AseDateTime)var.Value)._dateTime;
		}

		public override AseVariable ToAseVariable(object var, MpsContext projectContext)
		{
			var dateTime = _converter.ConvertTo<DateTime>(var);
			return new AseSingleVar(new AseDateTime(dateTime));
		}
	}

	public class DefaultVariableAccessor : BaseVariableAccessor
	{
		public DefaultVariableAccessor(IRendererValueConverter converter) : base(converter) { }

		public override object ToProjectVariableValue(AseVariable var, Constraint constraint, MpsContext projectContext)
		{
			// Every value of a type handled here reads as an empty string, while writes wrap the
			// incoming object unchanged.
			return "";
		}

		public override AseVariable ToAseVariable(object var, MpsContext projectContext)
		{
			return new AseSingleVar(var);
		}
	}

	public class DropListVariableAccessor : BaseVariableAccessor
	{
		public DropListVariableAccessor(IRendererValueConverter converter) : base(converter) { }

		public override object ToProjectVariableValue(AseVariable var, Constraint constraint, MpsContext projectContext)
		{
			if (var is null) return null;
			// Drop-list values are exposed as text, matched against the enum value texts listed in
			// the constraint.
			return var.Value?.ToString();
		}

		public override AseVariable ToAseVariable(object var, MpsContext projectContext)
		{
			return new AseSingleVar(var);
		}

		/// <summary>
		/// Fills the allowed values from the project enum named by the constraint; a project with
		/// enum "Sizes" holding S and M gives Enum ["S","M"], and an unknown name gives an empty
		/// array rather than null.
		/// </summary>
		public override Constraint GetConstraint(AseVarConstraint constraint, MpsProject project)
		{
			Constraint returnConstraint = new Constraint(constraint);

			AseEnum enumObj = project.GetEnum(constraint.EnumName);
			if (enumObj != null)
			{
				returnConstraint.Enum = enumObj.Select(x => x.ValueText).ToArray();
			}
			else
			{
				returnConstraint.Enum = Array.Empty<string>();
			}

			return returnConstraint;
		}
	}

	public class FontVariableAccessor : BaseVariableAccessor
	{
		public FontVariableAccessor(IRendererValueConverter converter) : base(converter) { }

		public override object ToProjectVariableValue(AseVariable var, Constraint constraint, MpsContext projectContext)
		{
			AseFont font = (AseFont)var?.Value;
			if (font is null) return null;

			FontDescr descr = font.FontDescriptor;

			// Rebuilds a front-end font from the stored descriptor's name, point size and style.
			var atomFont = new AtomFont(descr.Name, descr.PtSize, descr.Style);

			return atomFont;
		}

		public override AseVariable ToAseVariable(object var, MpsContext projectContext)
		{
			if(var is null)
			{
                // A null input is stored as an AseSingleVar wrapping a null variable, not as a
                // null result.
                return new AseSingleVar((AseVariable)null);
            }

			// The input is first converted to AtomFont and then cast explicitly to FontDescr
			// before it is wrapped.
			var font = _converter.ConvertTo<AtomFont>(var);
			return new AseSingleVar(new AseFont((FontDescr)font));
		}
	}
}
