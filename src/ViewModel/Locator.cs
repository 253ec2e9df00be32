using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace ValleVex.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public static class Locator
    {
        /// <summary>
        /// Runs once, before MainVM is first read; SimpleIoc then returns one shared MainViewModel
        /// for every binding.
        /// </summary>
        static Locator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

           SimpleIoc.Default.Register<MainViewModel>();
        
        }

        public static MainViewModel MainVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

    }
}
