/*
 * Holds the list of update projects and maps it to an update-projects element whose children are
 * update-project elements; Remove drops projects by upgrade code.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using BWXmlEx;

namespace GarneZo {
    public class UpdateProjectSet : BWXmlObject {

        private UpdateProject[] _updateProjects;

        public UpdateProject[] UpdateProjects {
            get { return _updateProjects; }
            set { _updateProjects = value; }
        }

        public UpdateProjectSet() {
        }

        public void FromXml(BWXmlInput inp) {
            List<BWXmlObject> updateProjects = inp.GetObjects();
            // Without child objects the set becomes empty; with an empty list the array keeps its
            // previous value, which is null for a new set.
            if (updateProjects == null) {
                _updateProjects = new UpdateProject[] { };
                return;
            }
            int n = updateProjects.Count;
            if (n > 0) {
                _updateProjects = new UpdateProject[n];
                for (int i = 0; i < n; i++) {
                    // Each child must be an UpdateProject, or the cast throws
                    // InvalidCastException.
                    _updateProjects[i] = (UpdateProject) updateProjects[i];
                }
            }
        }

        public void ToXml(BWXmlOutput outp) {
            outp.BeginElement("update-projects");
            // A null array writes an empty update-projects element.
            if (_updateProjects != null) {
                foreach (UpdateProject up in _updateProjects) {
                    up.ToXml(outp);
                }
            }
            outp.EndElement();
        }

        /// <summary>
        /// 依据项目ID，移除更新项目。
        /// </summary>
        /// <param name="productUpgradeCode"></param>
        /// <returns></returns>
        public UpdateProject[] Remove(string productUpgradeCode) {
            // Every project whose code equals the argument is removed, compared case-sensitively;
            // codes A, B, A with A removed leave B. A null argument or array returns the array
            // unchanged.
            if (_updateProjects != null && productUpgradeCode != null) {
                List<UpdateProject> l = new List<UpdateProject>();
                foreach (UpdateProject up in _updateProjects) {
                    if (!productUpgradeCode.Equals(up.ProductUpgradeCode)) {
                        l.Add(up);
                    }
                }
                UpdateProject[] ups = new UpdateProject[l.Count];
                for (int i = 0; i < l.Count; i++) {
                    ups[i] = l[i];
                }
                _updateProjects = ups;
            }
            return _updateProjects;
        }

    }
}
