/*
 * Tests the MVVM helpers: SetProperty and GetPropertyWithInit on a small ObservableObject, the
 * property check of ExtractPropertyName, and enum descriptions. field and StaticProperty sit on
 * the test class only to serve as selectors that must be rejected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using Horizon.Common.MVVM;
using Xunit;

namespace Horizon.Tests
{
    public class MvvmTests
    {
        private enum Sample
        {
            [Description("First one")]
            First,
            Second,
        }

        private class Model : ObservableObject
        {
            private string name;
            private List<int> items;
            /// <summary>
            /// Counts runs of the Items initializer, so the test can show it ran exactly once.
            /// </summary>
            public int InitCount;

            public string Name
            {
                get => name;
                set => SetProperty(ref name, value, () => Name);
            }

            public List<int> Items => GetPropertyWithInit(ref items, () => { InitCount++; return new List<int>(); });
        }

        public static int StaticProperty { get; set; }
        public int field;

        [Fact]
        public void SetPropertyRaisesOnlyOnAChange()
        {
            var model = new Model();
            var raised = new List<string>();
            model.PropertyChanged += (s, e) => { Assert.Same(model, s); raised.Add(e.PropertyName); };

            model.Name = "a";
            // Setting the same value again raises nothing, so two real changes give two events,
            // each sent by the model itself.
            model.Name = "a";
            model.Name = "b";

            Assert.Equal(new[] { "Name", "Name" }, raised);
            Assert.Same(model.Items, model.Items);
            Assert.Equal(1, model.InitCount);
        }

        [Fact]
        public void SelectorsThatDoNotReadAnInstancePropertyAreRejected()
        {
            Assert.Throws<ArgumentNullException>(() => NotifyPropertyChangedExtension.ExtractPropertyName<int>(null));
            // A field, a static property, and a static property behind a boxing conversion are
            // each refused; only reading an instance property passes.
            Assert.Throws<ArgumentException>(() => ((Expression<Func<int>>)(() => field)).ExtractPropertyName());
            Assert.Throws<ArgumentException>(() => ((Expression<Func<int>>)(() => StaticProperty)).ExtractPropertyName());
            Assert.Throws<ArgumentException>(() => ((Expression<Func<object>>)(() => (object)StaticProperty)).ExtractPropertyName());
        }

        [Fact]
        public void EnumDescriptionFallsBackToTheName()
        {
            Assert.Equal("First one", Sample.First.GetDescription());
            Assert.Equal("Second", Sample.Second.GetDescription());
            // An undefined value, 5, falls back to its number. GetDescriptions lists the members
            // in the order the assertion expects, First before Second.
            Assert.Equal("5", ((Sample)5).GetDescription());
            Assert.Equal(new[] { "First one", "Second" }, EnumDescription.GetDescriptions(typeof(Sample)));
        }
    }
}
