/*
 * Registers DesignerInterface with Autofac as its own type under the default lifetime, so each
 * resolution creates a new instance.
 */
using Autofac;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Design.AtomProperties;
using PelteMex.Rubicon.Design.AtomProperties.Accessors;
using PelteMex.Rubicon.Design.DesignToolProviders;

namespace PelteMex.Rubicon.Design.IoC
{
	public class DesignModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<DesignerInterface>();
		}
	}
}
