using System;
using System.Collections;
using app_manageML.utils;

using System.Windows.Forms;

namespace app_manageML.dataAndGUI
{
  ///<summary>Use when... if node with member childs, and on member changed better use this type - it holds the sorting on
  /// CustomListView</summary>
  internal class TreeNodeWithMembers:TreeNode
  {
    ///<summary>Use when... if node with member childs, and on member changed better use this type - it holds the sorting on
    /// CustomListView</summary>
    public TreeNodeWithMembers(String value, int tagValue):base()
    {
      this.Name = value;
      this.Text = value;
      this.Tag= tagValue;
      members = new ArrayList();
    }

    ///<summary>Use when... if node with member childs, and on member changed better use this type - it holds the sorting on
    /// CustomListView</summary>
    public TreeNodeWithMembers(String value, String tagValue):base()
    {
      this.Name = value;
      this.Text = value;
      this.Tag= tagValue;
      members = new ArrayList();
    }


    ///<summary>Use when... if node with member childs, and on member changed better use this type - it holds the sorting on
    ///CustomListView</summary>
    public TreeNodeWithMembers(String value):base()
    {
      this.Name = value;
      this.Text = value;
      members = new ArrayList();      
    }

    public void addMember(object value)
    {
        members.Add(value);
        ((AddressMO)value).Node = this;
    }

    private void addrMO_EnabledChanged(object obj,EventArgs ea)
    {
        if (!((AddressMO)obj).Enabled)
        {
            members.Remove((AddressMO)obj);
            ((AddressMO)obj).EnabledChanged -= new System.EventHandler(addrMO_EnabledChanged);
        }
    }

    public void removeFromMembers(AddressMO addrMO)
    {
        members.Remove(addrMO);      
    }

    private void updateTreeView()
    {
        if (getMembers().Count == 1)
        {
            if (((TreeNodeWithMembers)Parent).getMembers().Count == 1)
            {
                ((TreeNodeWithMembers)Parent).updateTreeView();
                members.Remove(this);

            }else
            {
                this.Remove();
                this.members.Remove(this);
            }
        }
    }

    public void setMembers(ArrayList members)
    {
      this.members = members;
    }

    public bool isLeave()
    {
      if (this.Level > 4)
      {
        throw new Exception("Exception during compare - depth of tree is too high");
      }
      if (Level == 4)
      {
        return true;
      }else
      {
        return false;
      }
    }
    //call when isLeave
    public int getCP_ifFlat()
    {
      if (members.Count != 1)
      {
        throw new Exception("Exception during compare - elements differ from 1");
      }
      return Convert.ToInt32(((AddressMO)members[0]).FlatNum);
    }

    public ArrayList getMembers()
    {
      ArrayList allMembers = new ArrayList();
      TreeNodeCollection tnc = this.Nodes;
      members.Sort();
      allMembers.AddRange(members);
      foreach (TreeNodeWithMembers tnwmMember in tnc)
      {
          allMembers.AddRange(tnwmMember.getMembers());          
      }
      return allMembers;
    }
    private ArrayList members;
  }


}
