using PelteMex.Atom;
using PelteMex.Rubicon.Commands;
using PelteMex.Rubicon.Design.AtomProperties;
using PelteMex.AppManager;
using PelteMex.Rubicon.Design.AtomProperties.Accessors;

namespace PelteMex.Rubicon.Design.IoC
{
	/// <summary>
	/// Property types that are not registered here fall back to DefaultAtomPropertyAccessor through
	/// the unkeyed registration.
	/// </summary>
	class AtomPropertiesModule : Autofac.Module
	{
		protected override void Load(Autofac.ContainerBuilder builder)
		{
			builder.RegisterType<AtomPropertyService>().As<IAtomPropertyService>();
			builder.RegisterType<DefaultAtomPropertyAccessor>().As<IAtomPropertyAccessor>();

			LoadAtomPropertyAccessors(builder);
		}
		
		private void LoadAtomPropertyAccessors(Autofac.ContainerBuilder builder)
		{
			RegisterAtomPropertyAccessor<AtomArrangeTypePropertyAccessor>(builder, AtomPropertyType.ATOM_ARRANGETYPE);
			RegisterAtomPropertyAccessor<AtomOptionVisibilityPropertyAccessor>(builder, AtomPropertyType.ATOM_OPTION_VISIBILITY);
			RegisterAtomPropertyAccessor<ThemeColorRefAccessor>(builder, AtomPropertyType.COLOR_FILL);
			RegisterAtomPropertyAccessor<ThemeEnumRefAccessor<Themes.ThemeGradient>>(builder, AtomPropertyType.COLOR_GRADIENTTYPE);
			RegisterAtomPropertyAccessor<ThemeColorRefAccessor>(builder, AtomPropertyType.COLOR_LINE);		
			RegisterAtomPropertyAccessor<SymbolPropertyAccessor>(builder, AtomPropertyType.SYMBOL_ERROR_PROPERTY);
			RegisterAtomPropertyAccessor<AtomImageWrapPropertyAccessor>(builder, AtomPropertyType.ATOM_IMAGEWRAPTYPE);
			RegisterAtomPropertyAccessor<ThemeColorRefAccessor>(builder, AtomPropertyType.COLOR_TEXT);
			RegisterAtomPropertyAccessor<ThemeIntRefAccessor>(builder, AtomPropertyType.THICKNESS_LINE);
			RegisterAtomPropertyAccessor<ThemeEnumRefAccessor<Themes.ThemeLineStyle>>(builder, AtomPropertyType.LINE_STYLE);
			RegisterAtomPropertyAccessor<ButtonTypePropertyAccessor>(builder, AtomPropertyType.ATOM_BUTTON_TYPE);
			RegisterAtomPropertyAccessor<CheckboxTypePropertyAccessor>(builder, AtomPropertyType.ATOM_CHECKBOX_TYPE);
			RegisterAtomPropertyAccessor<SymbolPropertyAccessor>(builder, AtomPropertyType.AUTO_SYMBOL_SOURCE);
			RegisterAtomPropertyAccessor<DragTypePropertyAccessor>(builder, AtomPropertyType.ATOM_DRAG_TYPE);
			RegisterAtomPropertyAccessor<FontTypePropertyAccessor>(builder, AtomPropertyType.FONT_SIZE);
			RegisterAtomPropertyAccessor<AtomGridInsertTypePropertyAccessor>(builder, AtomPropertyType.GRID_INSERT_TYPE);
			RegisterAtomPropertyAccessor<AtomGridSnapTypePropertyAccessor>(builder, AtomPropertyType.GRID_SNAP_TYPE);
			RegisterAtomPropertyAccessor<AtomOptionVisibilityPropertyAccessor>(builder, AtomPropertyType.GRID_OPTION_VISIBILITY);
			RegisterAtomPropertyAccessor<HorizontalAlignPropertyAccessor>(builder, AtomPropertyType.SHAPE_BITMAP_HALIGN);
			RegisterAtomPropertyAccessor<ThemeEnumRefAccessor<Themes.ShapeType>>(builder, AtomPropertyType.SHAPE_TYPE);
			RegisterAtomPropertyAccessor<SymbolPropertyAccessor>(builder, AtomPropertyType.CAPTION_SYMBOL_SOURCE);
			RegisterAtomPropertyAccessor<SymbolateModePropertyAccessor>(builder, AtomPropertyType.ADVANCED_SYMBOLATE_MODE);
			RegisterAtomPropertyAccessor<AtomTargetScanTypePropertyAccessor>(builder, AtomPropertyType.ATOM_OPTION_TARGET_SCAN);
			RegisterAtomPropertyAccessor<SymbolPropertyAccessor>(builder, AtomPropertyType.RADIO_SYMBOL_SOURCE);
			RegisterAtomPropertyAccessor<VerticalAlignPropertyAccessor>(builder, AtomPropertyType.SHAPE_BITMAP_VALIGN);
			RegisterAtomPropertyAccessor<MediaFilePropertyAccessor>(builder, AtomPropertyType.FILE);	
			RegisterAtomPropertyAccessor<SymbolPropertyAccessor>(builder, AtomPropertyType.SYMBOL_PROPERTY);
			// These property types are mapped on purpose to UnsupportedObjectAccessor rather than
			// left to the default accessor.
			RegisterAtomPropertyAccessor<UnsupportedObjectAccessor>(builder, AtomPropertyType.EMBEDDED_ATOM);
			RegisterAtomPropertyAccessor<UnsupportedObjectAccessor>(builder, AtomPropertyType.COLOR_TEXT_STYLE);
			RegisterAtomPropertyAccessor<UnsupportedObjectAccessor>(builder, AtomPropertyType.GENERIC_CONTROL_LIST);
			RegisterAtomPropertyAccessor<UnsupportedObjectAccessor>(builder, AtomPropertyType.GENERIC_OBJECT_LIST_LINE);
			RegisterAtomPropertyAccessor<UnsupportedObjectAccessor>(builder, AtomPropertyType.GENERIC_OBJECT_LIST);
			RegisterAtomPropertyAccessor<UnsupportedObjectAccessor>(builder, AtomPropertyType.GENERIC_INT_LIST);
		}

		/// <summary>
		/// Each accessor is keyed by its property type, so one accessor class can serve several
		/// types.
		/// </summary>
		private void RegisterAtomPropertyAccessor<TAccessor>(Autofac.ContainerBuilder builder, AtomPropertyType type)
			where TAccessor : IAtomPropertyAccessor
		{
			builder.RegisterType<TAccessor>().Keyed<IAtomPropertyAccessor>(type);
		}

	}
}
