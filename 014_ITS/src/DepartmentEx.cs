using System;
using System.Collections.Generic;
using EP.Repository;
using ITS.Load;

namespace ITS
{
    /// <summary>
    /// Информация об организации
    /// </summary>
    class DepartmentEx : Department
    {
        public DepartmentEx()
        {
        }

        public DepartmentEx(DepartmentLoad dep)
        {
            // Parent identities are kept only here and are not copied into a Clone.
            this.ParentIdentities = new List<string>();
            this.Name = dep.Name;
            this.ExternIdentities.AddRange(dep.ExternIdentities);
            this.ParentIdentities.AddRange(dep.ParentIdentities);
        }

        public Department Clone()
        {
            Department cli = new Department();
            cli.Id = this.Id;
            cli.Name = this.Name;
            cli.ParentId = this.ParentId;
            cli.ExternIdentities.AddRange(this.ExternIdentities);
            return cli;
        }
        
        public bool IsChanged;

        public List<string> ParentIdentities = new List<string>();

        public void MergeInfo(DepartmentBase dep)
        {
            // A parent is taken from another department only when this one has none yet.
            if (dep is DepartmentEx)
            {
                if (this.ParentId == 0 && (dep as DepartmentEx).ParentId != 0)
                {
                    this.ParentId = (dep as DepartmentEx).ParentId;
                    this.IsChanged = true;
                }
            }
            // A null name never overwrites the current one.
            if (this.Name != dep.Name && dep.Name != null)
            {
                this.Name = dep.Name;
                this.IsChanged = true;
            }
            foreach (string id in dep.ExternIdentities)
            {
                if (!this.ExternIdentities.Contains(id))
                {
                    this.ExternIdentities.Add(id);
                    this.IsChanged = true;
                }
            }
            // New parent identities do not set IsChanged.
            if (dep is DepartmentLoad)
            {
                foreach (string pid in (dep as DepartmentLoad).ParentIdentities)
                {
                    if (!this.ParentIdentities.Contains(pid))
                        this.ParentIdentities.Add(pid);
                }
            }
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
