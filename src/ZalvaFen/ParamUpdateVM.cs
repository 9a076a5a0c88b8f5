/*
 * Exposes the entries of the first MotorInfo collection from the shared ParamManage instance as a
 * list. The list is copied once, in index order, during construction, so later changes to that
 * collection are not reflected.
 */
using System.Collections.Generic;

using MotorSupport.ViewModel;
using MotorSupport.Param;

namespace MotorSupport.ZalvaFen
{
    class ParamUpdateVM : ViewModelBase
    {
        public List<MotorParam> ParamList
        {
            get { return _paramList; }
        }
        private readonly ParamManage _paramManage = ParamManage.GetInstance();
        private List<MotorParam> _paramList = new List<MotorParam>();

        public ParamUpdateVM()
        {
            for (int i = 0; i < _paramManage.MotorInfo[0].Count; i++)
            {
                _paramList.Add(_paramManage.MotorInfo[0].Values[i]);
            }
        }
    }
}
