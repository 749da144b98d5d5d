/*
 * Keeps a static registry of visual-state styles keyed by lowercase state name and applies them to
 * controls. The static constructor fills it with required, erroneous, disabled, readonly and an
 * attribute-less invisible entry. applyDefStyle chooses a style for a state, preferring a
 * passed-in default whose id names that state over the registry. It then overlays that style on an
 * initial style and pushes the result onto the target.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AlnoLio {
	public class BWStateStyles {
		public enum State {initial,required,erroneous,disabled,readOnly,invisible,nostate,active,focus,hover}
		public static Dictionary<string,BWStyle> Styles = new Dictionary<string,BWStyle>();

		static BWStateStyles() {
			BWStyle st;
			st = new BWStyle(State.required.ToString());
			st.addAttr(new BWColorElement(System.Drawing.Color.Black));
			st.addAttr(new BWBackColorElement(System.Drawing.Color.Yellow));
			Styles.Add(st.id,st);
			st = new BWStyle(State.erroneous.ToString());
			st.addAttr(new BWColorElement(System.Drawing.Color.White));
			st.addAttr(new BWBackColorElement(System.Drawing.Color.Red));
			Styles.Add(st.id,st);
			st = new BWStyle(State.disabled.ToString());
			st.addAttr(new BWColorElement(System.Drawing.SystemColors.GrayText));
			st.addAttr(new BWBackColorElement(System.Drawing.SystemColors.Control));
			Styles.Add(st.id,st);
			// Lowercased to "readonly" because both applyDefStyle overloads look the registry up
			// with state.ToLower(); the other names are already lowercase.
			st = new BWStyle(State.readOnly.ToString().ToLower());
			st.addAttr(new BWColorElement(System.Drawing.Color.Black));
			st.addAttr(new BWBackColorElement(System.Drawing.SystemColors.Control));
			Styles.Add(st.id,st);

			st = new BWStyle(State.invisible.ToString());
			Styles.Add(st.id,st);
		}

		public static bool applyDefStyle(string state, BWCtrl target, BWStyle def, ref BWStyle refStyle,  BWStyle initStyle, ref State refState) {
			BWStyle curStyle = target.Style;
			State oldState = refState;
			// Parsed case-insensitively, so "ReadOnly" and "readonly" both give State.readOnly; a
			// name outside the enum makes Enum.Parse throw before anything is applied.
			refState = (State) Enum.Parse(typeof(State),state,true);
			bool merge = true;
			// If the target doesn't support the state, curStyle stays its current Style; if the
			// registry has no entry, TryGetValue leaves curStyle null.
			if (target.supportsVisualState(refState)) {
				curStyle = def;
				if (curStyle == null || !BWSysUtils.equalsIgnoreCase(state, curStyle.id)) {
					if (Styles.TryGetValue(state.ToLower(), out curStyle)) {
						// A filter returning true turns merge off, so mergeWith below writes into
						// initStyle itself rather than into a copy.
						merge = !target.filterVisualStateStyle(refState, ref curStyle);
					}
				}
			}


			if (initStyle != null) curStyle = initStyle.mergeWith(curStyle, merge);
			target.onStateStyleChange(refState, oldState);
			if (curStyle != null) {
				if (curStyle.attr != null) {
					foreach(BWStyleAttr a in curStyle.attr) {
						if (BWStyle.applyProp(target, a)) {
						}
					}
				}
				target.Style = curStyle;
				return true;
			}
			else {
				// Reached only when initStyle and the chosen style are both null, since mergeWith
				// always returns a style.
				target.restoreInitStyle();
				target.refresh();
				return false;
			}
		}

		public static bool applyDefStyle(string state, Object target, BWStyle def,  BWStyle initStyle, out State refState) {
			BWStyle curStyle = def;
			// Looked up with the name lowercased, matching the stored keys.
			if (curStyle == null || !BWSysUtils.equalsIgnoreCase(state, curStyle.id)) Styles.TryGetValue(state.ToLower(), out curStyle);
			refState = (State) Enum.Parse(typeof(State),state,true);
			if (initStyle != null) curStyle = initStyle.mergeWith(curStyle, true);
 			if (curStyle != null) {
				curStyle.applyTo(target);
				return true;
			}
			else  {
				return false;
			}
		}

		public static bool hasStateStyle(Control c, State state) {
			if (c.Tag is BWCtrl) {
				if (state == ((BWCtrl)c.Tag).IState) return true;
			}
           return false;
        }
	}
}
