/*
 * Holds one button's mapping: its key number, a function code from Global.FUNCTION_ID, five detail
 * bytes and display text, with helpers to copy it, compare it and reset it to a plain mouse
 * button. Every routine works on exactly five detail bytes.
 */
using System;

namespace MileVo
{
    /// <summary>
    /// 按鍵參數
    /// </summary>
    [Serializable]
    public class ProfileButtonParam
    {
        //1.建構函式
        public ProfileButtonParam()
        {

        }

        /// <summary>
        /// Copies the first five bytes of _param into this object's own array, so later changes to
        /// the caller's array don't reach it; _param needs at least five bytes or BlockCopy throws.
        /// </summary>
        public ProfileButtonParam(int _keyId, byte _functionId, byte[] _param)
        {
            keyId = _keyId;
            Buffer.BlockCopy(_param, 0, param, 0, 5);
            FunctionId = _functionId;
        }

        /// <summary>
        /// 按键Id
        /// </summary>
        private int keyId;

        public int KeyId
        {
            get { return keyId; }
            set
            {
                if (value != keyId)
                {
                    keyId = value;
                }
            }
        }

        /// <summary>
        /// 按键功能
        /// </summary>
        private byte functionId;

        public byte FunctionId
        {
            get { return functionId; }
            set 
            {
                if (value != functionId)
                {
                    functionId = value;
                }
            }
        }

        /// <summary>
        /// 顯示在UI上的文字
        /// </summary>
        private string context;

        public string Context
        {
            get { return context; }
            set 
            {
                if (value != context)
                {
                    context = value;
                }
            }
        }

        /// <summary>
        /// 按鍵功能細部參數
        ///</summary>       
        public byte[] param = new byte[5];

        /// <summary>
        /// Takes over every field; Context goes through string.Format, so a null source Context
        /// becomes an empty string.
        /// </summary>
        public void Copy(ProfileButtonParam _paramSrc)
        {
            this.KeyId = _paramSrc.KeyId;
            this.FunctionId = _paramSrc.FunctionId;
            this.Context = string.Format("{0}", _paramSrc.Context);
            Buffer.BlockCopy(_paramSrc.param, 0, param, 0, 5);
        }

        /// <summary>
        /// True when the function code, the key number and all five bytes match; Context is not
        /// compared. The loop leaves num at 5 only when no byte differed.
        /// </summary>
        public bool Compare(ProfileButtonParam _btnParam)
        {
            bool flagReturn = false;
            if (this.FunctionId == _btnParam.FunctionId && this.KeyId == _btnParam.KeyId)
            {
                int num;
                for (num = 0; num < 5; num++)
                {
                    if (this.param[num] != _btnParam.param[num])
                    {
                        break;
                    }
                }
                if (num == 5)
                {
                    flagReturn = true;
                }
            }
            return flagReturn;
        }

        /// <summary>
        /// Compares only the five detail bytes; _param must hold at least five.
        /// </summary>
        public bool CompareParam(byte[] _param)
        {
            bool flagReturn = false;
            int i;
            for (i = 0; i < 5; i++)
            {
                if (this.param[i] != _param[i])
                {
                    break;
                }
            }
            if (i == 5)
            {
                flagReturn = true;
            }

            return flagReturn;
        }

        /// <summary>
        /// Context must not be null; CompareTo uses the current culture's rules, and 0 means equal.
        /// </summary>
        public bool CompareContext(string _context)
        {
            return (this.Context.CompareTo(_context) == 0);
        }

        /// <summary>
        /// Makes a plain mouse button: id 0 stores 1, the leftButton value, in param[0] and zeros
        /// the rest. keyId and Context are left unchanged.
        /// </summary>
        public void SetDefault(int id)
        {
            functionId = (byte)Global.FUNCTION_ID.MouseButton;
            param[0] = (byte)(id + 1);
            for (int i = 1; i < 5; i++)
                param[i] = 0x00;
        }

        /// <summary>
        /// Per functionId to set Context.
        /// </summary>
        public string SetContext(byte funcId, Language lang)
        {
            return this.Context;
        }
    }
}
