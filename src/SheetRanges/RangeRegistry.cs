/*
 * Keeps one ScriptRegistry per sheet name and routes column (script entry) and range (event slot)
 * operations to it. A sheet must first be added with AddSheet; AddColumn, AddRange and
 * AddRangeLocked throw for an unknown sheet. Operations by entry name scan every sheet, act on
 * each sheet holding that entry, and throw only when none did. Edited entries and slots are
 * written back into their dictionaries. Failures throw a plain Exception with no message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RangeSets;
using ScriptCatalog;

namespace SheetRanges
{
    internal class RangeRegistry
    {
        /// <summary>
        /// Sheet name to its registry; AddSheet keeps names unique.
        /// </summary>
        private Dictionary<string, ScriptRegistry> _sheets;

        public RangeRegistry()
        {
            _sheets = new Dictionary<string, ScriptRegistry>();
        }

        public void AddSheet(string sheetName)
        {
            if (_sheets.Keys.Contains(sheetName))
            {
                // A duplicate sheet name is refused rather than replacing the existing registry
                // and its columns.
                throw new Exception();
            }
            _sheets[sheetName] = new ScriptRegistry();
        }

        public bool HasSheet(string sheetName)
        {
            return _sheets.ContainsKey(sheetName);
        }

        public void AddColumn(string sheetName, string name, string source, bool isShown, bool isSelected, string description)
        {
            if (!_sheets.Keys.Contains(sheetName))
            {
                throw new Exception();
            }
            _sheets[sheetName].RegisterScript(name, source, isShown, isSelected, description);
        }

        public void AddRange(string sheetName, string entryName, string slotName, uint filePosition, uint address, uint count, bool isActive)
        {
            if (!_sheets.Keys.Contains(sheetName))
            {
                throw new Exception();
            }
            // A false result from TryAddEvent is turned into an exception; ScriptRegistry decides
            // when adding fails.
            if (!_sheets[sheetName].TryAddEvent(entryName, slotName, filePosition, address, count, isActive))
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Same as AddRange with isActive always passed as true.
        /// </summary>
        public void AddRangeLocked(string sheetName, string entryName, string slotName, uint filePosition, uint address, uint count)
        {
            if (!_sheets.Keys.Contains(sheetName))
            {
                throw new Exception();
            }
            if (!_sheets[sheetName].TryAddEvent(entryName, slotName, filePosition, address, count, true))
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Finds the smallest address span covering every non-empty slot of entryName across all
        /// sheets. Example: slots at address 16 with count 4 and address 30 with count 2 give first
        /// 16, last 31, so start 16 and length 16.
        /// </summary>
        public void FindRange(string entryName, out uint start, out uint length)
        {
            uint first = uint.MaxValue;
            uint last = 0u;
            foreach (ScriptRegistry registry in _sheets.Values)
            {
                if (!registry.GetScripts().ContainsKey(entryName))
                {
                    continue;
                }
                ScriptRegistry.ScriptEntry entry = registry.GetScripts()[entryName];
                foreach (ScriptRegistry.EventSlot slot in entry.Slots.Values)
                {
                    // Zero-count slots are skipped because Address + 0 - 1 would give an end below
                    // the start, or wrap to uint.MaxValue at address 0.
                    if (slot.Count == 0u)
                    {
                        continue;
                    }
                    if (slot.Address < first)
                    {
                        first = slot.Address;
                    }
                    if (slot.Address + slot.Count - 1u > last)
                    {
                        last = slot.Address + slot.Count - 1u;
                    }
                }
            }
            // With no non-empty slot, first stays uint.MaxValue and last stays 0. This case also
            // covers an entry name no sheet has.
            if (last < first)
            {
                throw new Exception();
            }
            start = first;
            length = last - first + 1u;
        }

        /// <summary>
        /// Any exception from FindRange passes through unchanged.
        /// </summary>
        public uint GetRangeLength(string entryName)
        {
            uint start;
            uint length;
            FindRange(entryName, out start, out length);
            return length;
        }

        /// <summary>
        /// Returns name and source pairs for shown entries of all sheets, so the array holds two
        /// strings per shown entry. hasSource tells whether any entry, shown or hidden, has a
        /// non-empty source. selectedIndices gives the pair positions of selected entries. Example:
        /// shown A, hidden B, then shown and selected C give [A, srcA, C, srcC] and indices [1].
        /// </summary>
        public string[] CollectShownColumns(ref bool hasSource, ref uint[] selectedIndices)
        {
            bool found = false;
            foreach (ScriptRegistry registry in _sheets.Values)
            {
                foreach (ScriptRegistry.ScriptEntry entry in registry.GetScripts().Values.ToArray())
                {
                    if (!string.IsNullOrEmpty(entry.Source))
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }

            List<string> names = new List<string>();
            List<uint> indices = new List<uint>();
            uint index = 0u;
            foreach (ScriptRegistry registry in _sheets.Values)
            {
                foreach (ScriptRegistry.ScriptEntry entry in registry.GetScripts().Values.ToArray())
                {
                    if (!entry.IsShown)
                    {
                        continue;
                    }
                    names.Add(entry.Name);
                    // A null source becomes "" so every pair has two strings.
                    names.Add(string.IsNullOrEmpty(entry.Source) ? "" : entry.Source);
                    if (entry.IsSelected)
                    {
                        indices.Add(index);
                    }
                    // Counts only shown entries, so index is a pair position: pair i starts at
                    // names[2 * i].
                    index++;
                }
            }
            hasSource = found;
            selectedIndices = indices.ToArray();
            return names.ToArray();
        }

        public void SetAllColumnFlags(bool isShown, bool isSelected)
        {
            // A selected column must also be shown. The check runs before any entry is changed.
            if (isSelected && !isShown)
            {
                throw new Exception();
            }
            foreach (ScriptRegistry registry in _sheets.Values)
            {
                Dictionary<string, ScriptRegistry.ScriptEntry> scripts = registry.GetScripts();
                for (int i = 0; i < scripts.Count; i++)
                {
                    // Keys are taken by position from a fresh array; the edited entry is stored
                    // back under the same key.
                    string key = scripts.Keys.ToArray()[i];
                    ScriptRegistry.ScriptEntry entry = scripts[key];
                    entry.IsShown = isShown;
                    entry.IsSelected = isSelected;
                    scripts[key] = entry;
                }
            }
        }

        /// <summary>
        /// Sets both flags on the named entry in every sheet that has it, and throws if no sheet
        /// had it.
        /// </summary>
        public void SetColumnFlags(string entryName, bool isShown, bool isSelected)
        {
            if (isSelected && !isShown)
            {
                throw new Exception();
            }
            bool updated = false;
            foreach (ScriptRegistry registry in _sheets.Values)
            {
                if (!registry.GetScripts().ContainsKey(entryName))
                {
                    continue;
                }
                ScriptRegistry.ScriptEntry entry = registry.GetScripts()[entryName];
                entry.IsShown = isShown;
                entry.IsSelected = isSelected;
                registry.GetScripts()[entryName] = entry;
                updated = true;
            }
            if (!updated)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Sets FilePosition on the named slot of the entry in every sheet that has both. Sheets
        /// whose entry lacks that slot are passed over. The method throws only if no sheet matched.
        /// </summary>
        public void SetRangeOffset(string entryName, string slotName, uint value)
        {
            bool updated = false;
            foreach (ScriptRegistry registry in _sheets.Values)
            {
                if (!registry.GetScripts().ContainsKey(entryName))
                {
                    continue;
                }
                ScriptRegistry.ScriptEntry entry = registry.GetScripts()[entryName];
                if (!entry.Slots.ContainsKey(slotName))
                {
                    continue;
                }
                ScriptRegistry.EventSlot slot = entry.Slots[slotName];
                slot.FilePosition = value;
                // Stores the edited slot back into the entry's slot dictionary.
                entry.Slots[slotName] = slot;
                updated = true;
            }
            if (!updated)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Same lookup as SetRangeOffset, but sets IsActive on each matching slot.
        /// </summary>
        public void SetRangeLocked(string entryName, string slotName, bool isActive)
        {
            bool updated = false;
            foreach (ScriptRegistry registry in _sheets.Values)
            {
                if (!registry.GetScripts().ContainsKey(entryName))
                {
                    continue;
                }
                ScriptRegistry.ScriptEntry entry = registry.GetScripts()[entryName];
                if (!entry.Slots.ContainsKey(slotName))
                {
                    continue;
                }
                ScriptRegistry.EventSlot slot = entry.Slots[slotName];
                slot.IsActive = isActive;
                entry.Slots[slotName] = slot;
                updated = true;
            }
            if (!updated)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Marks exactly the entries whose key is in chosenNames as selected and clears every other
        /// selection. Names that match no entry are ignored. A chosen entry that is not shown
        /// throws part way through, after earlier entries have already been changed.
        /// </summary>
        public void SelectColumnsOnly(string[] chosenNames)
        {
            foreach (ScriptRegistry registry in _sheets.Values)
            {
                Dictionary<string, ScriptRegistry.ScriptEntry> scripts = registry.GetScripts();
                for (int i = 0; i < scripts.Count; i++)
                {
                    string key = scripts.Keys.ToArray()[i];
                    ScriptRegistry.ScriptEntry entry = scripts[key];
                    bool keep = chosenNames.Contains(key);
                    if (keep && !entry.IsShown)
                    {
                        throw new Exception();
                    }
                    entry.IsSelected = keep;
                    scripts[key] = entry;
                }
            }
        }

        /// <summary>
        /// Delegates to the sheet's own registry. An unknown sheet gives empty outputs instead of
        /// an exception.
        /// </summary>
        public void CollectBindings(string sheetName, string entryName, out RangeList ranges, out List<ScriptRegistry.ScriptEntry> entries)
        {
            if (_sheets.Keys.Contains(sheetName))
            {
                _sheets[sheetName].CollectBindings(entryName, out ranges, out entries);
                return;
            }
            ranges = new RangeList();
            entries = new List<ScriptRegistry.ScriptEntry>();
        }
    }
}
