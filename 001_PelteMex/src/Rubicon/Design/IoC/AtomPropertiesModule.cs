/*
 * Registers with Autofac the atom property service and the accessors that read and write atom
 * properties. Besides one unkeyed default accessor, each accessor is registered keyed by the
 * AtomPropertyType it serves, so a consumer can pick the accessor for a property type by its key.
 * One accessor class can serve several types, and one generic accessor is closed over different
 * theme enums.
 */
using PelteMex.Atom;
using Autofac;
using PelteMex.Rubicon.Design.AtomProperties;
using PelteMex.AppManager;
using PelteMex.Rubicon.Design.AtomProperties.Accessors;

namespace PelteMex.Rubicon.Design.IoC
{
	/// <summary>
	/// The class is internal, so only code in its own assembly can add it to a container builder.
	/// </summary>
	class AtomPropertiesModule : Autofac.Module
	{
		protected override void Load(Autofac.ContainerBuilder builder)
		{
			// No lifetime is given, so Autofac's default applies and every resolution gets a new
			// instance.
			builder.RegisterType<AtomPropertyService>().As<IAtomPropertyService>();
			// A plain resolve of IAtomPropertyAccessor does not return keyed registrations, so
			// this unkeyed registration is what an unkeyed request gets.
			builder.RegisterType<DefaultAtomPropertyAccessor>().As<IAtomPropertyAccessor>();

			LoadAtomPropertyAccessors(builder);
		}
		
		private void LoadAtomPropertyAccessors(Autofac.ContainerBuilder builder)
		{
			RegisterAtomPropertyAccessor<AtomArrangeTypePropertyAccessor>(builder, AtomPropertyType.AutoArrange);
			RegisterAtomPropertyAccessor<AtomOptionVisibilityPropertyAccessor>(builder, AtomPropertyType.AutoInsert);
			// ThemeColorRefAccessor also serves BorderColor, and SymbolPropertyAccessor serves
			// several symbol types below; each key still resolves to its own new instance.
			RegisterAtomPropertyAccessor<ThemeColorRefAccessor>(builder, AtomPropertyType.BgColor);
			RegisterAtomPropertyAccessor<ThemeEnumRefAccessor<PelteMex.Themes.ThemeGradient>>(builder, AtomPropertyType.BgGradient);
			RegisterAtomPropertyAccessor<ThemeColorRefAccessor>(builder, AtomPropertyType.BorderColor);		
			RegisterAtomPropertyAccessor<SymbolPropertyAccessor>(builder, AtomPropertyType.SymEdit);
			RegisterAtomPropertyAccessor<AtomImageWrapPropertyAccessor>(builder, AtomPropertyType.BkgImageWrap);
			RegisterAtomPropertyAccessor<ThemeIntRefAccessor>(builder, AtomPropertyType.BorderWidth);
			RegisterAtomPropertyAccessor<ThemeEnumRefAccessor<PelteMex.Themes.ThemeLineStyle>>(builder, AtomPropertyType.BorderStyle);
			RegisterAtomPropertyAccessor<ButtonTypePropertyAccessor>(builder, AtomPropertyType.ButtonType);
			RegisterAtomPropertyAccessor<CheckboxTypePropertyAccessor>(builder, AtomPropertyType.CheckboxType);
			RegisterAtomPropertyAccessor<SymbolPropertyAccessor>(builder, AtomPropertyType.CheckStateSymbol);
			RegisterAtomPropertyAccessor<DragTypePropertyAccessor>(builder, AtomPropertyType.DragType);
			RegisterAtomPropertyAccessor<FontTypePropertyAccessor>(builder, AtomPropertyType.Font);
			RegisterAtomPropertyAccessor<AtomGridInsertTypePropertyAccessor>(builder, AtomPropertyType.GridInsert);
			RegisterAtomPropertyAccessor<AtomGridSnapTypePropertyAccessor>(builder, AtomPropertyType.GridSnap);
			RegisterAtomPropertyAccessor<AtomOptionVisibilityPropertyAccessor>(builder, AtomPropertyType.GridVisible);
			RegisterAtomPropertyAccessor<HorizontalAlignPropertyAccessor>(builder, AtomPropertyType.HorizontalAlignment);
			RegisterAtomPropertyAccessor<ThemeEnumRefAccessor<PelteMex.Themes.ShapeType>>(builder, AtomPropertyType.Shape);
			RegisterAtomPropertyAccessor<SymbolPropertyAccessor>(builder, AtomPropertyType.UncheckStateSymbol);
			RegisterAtomPropertyAccessor<SymbolateModePropertyAccessor>(builder, AtomPropertyType.SymbolateMode);
			RegisterAtomPropertyAccessor<AtomTargetScanTypePropertyAccessor>(builder, AtomPropertyType.TargetScanType);
			RegisterAtomPropertyAccessor<SymbolPropertyAccessor>(builder, AtomPropertyType.Symbol);
			RegisterAtomPropertyAccessor<VerticalAlignPropertyAccessor>(builder, AtomPropertyType.VerticalAlignment);
			RegisterAtomPropertyAccessor<MediaFilePropertyAccessor>(builder, AtomPropertyType.Video);	
			RegisterAtomPropertyAccessor<SymbolPropertyAccessor>(builder, AtomPropertyType.Symbol);
			// These property types are all mapped to UnsupportedObjectAccessor rather than to an
			// accessor of their own.
			RegisterAtomPropertyAccessor<UnsupportedObjectAccessor>(builder, AtomPropertyType.Events);
			RegisterAtomPropertyAccessor<UnsupportedObjectAccessor>(builder, AtomPropertyType.TabControls);
			RegisterAtomPropertyAccessor<UnsupportedObjectAccessor>(builder, AtomPropertyType.MultipleChoiceAnswers);
			RegisterAtomPropertyAccessor<UnsupportedObjectAccessor>(builder, AtomPropertyType.VocabularyList);
			RegisterAtomPropertyAccessor<UnsupportedObjectAccessor>(builder, AtomPropertyType.TagList);
		}

		/// <summary>
		/// The constraint lets only IAtomPropertyAccessor implementations be registered under a
		/// property-type key.
		/// </summary>
		private void RegisterAtomPropertyAccessor<TAccessor>(Autofac.ContainerBuilder builder, AtomPropertyType type)
			where TAccessor : IAtomPropertyAccessor
		{
			builder.RegisterType<TAccessor>().Keyed<IAtomPropertyAccessor>(type);
		}

	}
}
