/*
 * Keeps an ordered set of prompt strings, each with an active flag that starts as false. Add
 * ignores null, empty and duplicate prompts, comparing prompts with case. IsActive treats a null
 * or empty prompt as active and an unknown one as inactive.
 */
using System;
using System.Collections.Generic;

namespace Alrivio.Util {
public class OptionalFilterList {

    protected List<OItem> options = new List<OItem>();

    protected class OItem {
        public string Prompt;
        public bool IsActive;
    }

    public void Add(string prompt) {

        if (prompt == null) {
            return;
        }
        if (prompt.Length == 0) {
            return;
        }

        foreach (OItem p in options) {
            if (p.Prompt.Equals(prompt)) {
                // Exists
                return;
            }
        }

        OItem np = new OItem();
        np.Prompt = prompt;
        np.IsActive = false;
        options.Add(np);
    }

    public string[] GetPrompts() {
        // Prompts come back in the order they were added.
        string[] list = new string[options.Count];
        int i = 0;

        foreach (OItem o in options) {
            list[i++] = o.Prompt;
        }

        return list;
    }

    public string[] GetInactivePrompts() {
        List<string> list = new List<string>();
        foreach (OItem o in options) {
            if (!o.IsActive) {
                list.Add(o.Prompt);
            }
        }
        return list.ToArray();
    }

    public bool IsActive(string prompt) {

        // A null or empty prompt is never stored by Add, so it is reported as active and never
        // blocks anything.
        if (prompt == null || prompt.Length == 0) {
            return true;
        }

        foreach (OItem o in options) {
            if (o.Prompt.Equals(prompt)) {
                return o.IsActive;
            }
        }

        return false;
    }

    public void SetActive(string prompt, bool active) {

        // An unknown prompt is ignored and is not added.
        foreach (OItem o in options) {
            if (o.Prompt.Equals(prompt)) {
                o.IsActive = active;
                return;
            }
        }
    }

    public void Clear() {
        options.Clear();
    }

    public int Count {
        get {
            return options.Count;
        }
    }
}

}
