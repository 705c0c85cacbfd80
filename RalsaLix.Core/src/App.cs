/*
 * Registers each creatable type whose name ends in "Service" as a lazy singleton behind its
 * interfaces, then makes AppStart the startup object.
 */
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore.IoC;
using RalsaLix.Core.ViewModels;

namespace RalsaLix.Core
{
  public class App
    : MvxApplication
  {
    public override void Initialize()
    {
      CreatableTypes()
        .EndingWith("Service")
        .AsInterfaces()
        .RegisterAsLazySingleton();

      this.RegisterAppStart(new AppStart());
    }
  }
}
