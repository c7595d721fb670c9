/*
 * Keeps a static list pairing outer forms with inner forms that edit an object. Register hooks
 * both forms' Closing events: the outer handler cancels every close while hooked, and closing the
 * inner form drops its pairs and unhooks both forms.
 */
namespace Alrivio.Forms {
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public abstract class DependentFormManager {
        /// <summary>
        /// One entry per Register call, so the same pair can appear more than once.
        /// </summary>
        private static List<Dependency> dependencies = new List<Dependency>();
        /// <summary>
        /// Cached delegates, so the same instances can be unsubscribed later.
        /// </summary>
        private static CancelEventHandler outerClosing = new CancelEventHandler(outer_Closing);
        private static CancelEventHandler innerClosing = new CancelEventHandler(inner_Closing);
        private class Dependency {
            public Form OuterForm;
            public Form InnerForm;
            public object InnerEditObject;
        }
        public static void Register(Form outer, Form inner, object editObject) {
            Dependency dependency = new Dependency();
            dependency.OuterForm = outer;
            dependency.InnerForm = inner;
            dependency.InnerEditObject = editObject;
            dependencies.Add(dependency);
            outer.Closing += outerClosing;
            inner.Closing += innerClosing;
        }
        public static Form GetInnerForm(Form outerForm, object editObject) {
            // Compares by reference and returns the first matching pair, or null if there is none.
            foreach (Dependency d in dependencies)
                if (d.OuterForm == outerForm && d.InnerEditObject == editObject)
                    return d.InnerForm;

            return null;
        }
        static void outer_Closing(object sender, CancelEventArgs e) {
            // Cancels unconditionally, so the outer form can close only after inner_Closing
            // unsubscribes this handler.
            e.Cancel = true;
        }
        public static bool CanCloseOuter(Form outerForm) {
            foreach (Dependency d in dependencies)
                if (d.OuterForm == outerForm) {
                    MessageForm.ShowOK(null, "Window cannot be closed because a nested object window is still open.");
                    d.InnerForm.BringToFront();
                    return false;
                }
            return true;
        }
        static void inner_Closing(object sender, CancelEventArgs e) {
            // Walks backward so RemoveAt doesn't skip entries, and each removal detaches one
            // subscription per form.
            for (int retries = dependencies.Count - 1; retries >= 0; retries--) {
                Dependency dependency = dependencies[retries];
                if (dependency.InnerForm == sender) {
                    dependencies.RemoveAt(retries);
                    dependency.OuterForm.Closing -= outerClosing;
                    dependency.InnerForm.Closing -= innerClosing;
                }
            }
        }
    }
}
