/*
 * Builds random strings from a cryptographic generator and masks IPv4 addresses. The
 * GetRandomString overloads default to four digits with case unchanged. Each character comes from
 * NextRandom, which draws uniformly below a bound by rejection, and the whole string is then
 * optionally case-converted.
 */
using System;
using System.Security.Cryptography;

namespace FSLib.Value {
    public class Other {
        #region 产生随机字符串
        /// <summary>
        /// 产生随机数字组合.
        /// </summary>
        public static string GetRandomString() {
            return GetRandomString(4, ContentType.NumberOnly, OutType.NoChange);
        }
        /// <summary>
        /// 产生随机数字组合.由默认参数 数字组成 字母不大小写
        /// </summary>
        /// <param name="Length">数字长度</param>
        public static string GetRandomString(int Length) {
            return GetRandomString(Length, ContentType.NumberOnly, OutType.NoChange);
        }
        /// <summary>
        /// 产生随机数字组合.字母不大小写
        /// </summary>
        /// <param name="Length">数字长度</param>
        /// <param name="Contents">内容样式</param>
        public static string GetRandomString(int Length, ContentType Contents) {
            return GetRandomString(Length, Contents, OutType.NoChange);
        }
        /// <summary>
        /// 产生随机数字组合
        /// </summary>
        /// <param name="Length">数字长度</param>
        /// <param name="Contents">内容样式</param>
        /// <param name="OT">类型</param>
        public static string GetRandomString(int Length, ContentType Contents, OutType OT) {
            string result = "";
            int n = 1;
            // The generator is disposed once the loop ends.
            using(RandomNumberGenerator rnd = new RNGCryptoServiceProvider()) {
                for(; n <= Length; n++) {
                    switch(Contents) {
                        case ContentType.All:
                            // 33 plus 0–92 gives codes 33 to 125, printable ASCII from '!' to '}'.
                            result += (char)(33 + NextRandom(rnd, 93));
                            break;
                        case ContentType.NumberOnly:
                            // 48 plus 0–9 gives the digits '0' to '9'.
                            result += (char)(48 + NextRandom(rnd, 10));
                            break;
                        default:
                            //62
                            int m = NextRandom(rnd, 62);
                            if(m < 10)//如果小于10
                                result += (char)(48 + m);// 1---> 1
                            else if(m < 36)//如果小于36
                                result += (char)(55 + m);// 10---> A
                            else
                                result += (char)(m + 61);// 36---> a
                            break;
                    }

                }
            }
            // Only LowerCase lowers the string; UpperCase and any other value upper-case it.
            switch(OT) {
                case OutType.NoChange:
                    break;
                case OutType.LowerCase:
                    result = result.ToLower();
                    break;
                default:
                    result = result.ToUpper();
                    break;
            }
            return result;
        }

        private static int NextRandom(RandomNumberGenerator rng, int maxValue) {
            byte[] buffer = new byte[4];
            // limit is the largest multiple of maxValue not above uint.MaxValue, and redrawing
            // values at or above it keeps every remainder equally likely. For maxValue 10,
            // uint.MaxValue % 10 = 5, so limit is 4,294,967,290 and only the top six values are
            // redrawn.
            uint limit = uint.MaxValue - uint.MaxValue % (uint)maxValue;
            uint value;
            do {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while(value >= limit);
            return (int)(value % (uint)maxValue);
        }
        #endregion

        public static string IPMask(string IP, bool Encode) {
            if(Encode) {
                int end = IP.IndexOf(".", IP.IndexOf(".") + 1);
                // 不足两个"."(如IPv6地址)时整体隐藏
                return end == -1 ? "*" : IP.Substring(0, end) + ".*.*";
            }
            return IP;
        }

        public enum ContentType {
            NumberOnly = 0,
            CharactersOnly = 1,
            All = 2
        }

        public enum OutType {
            NoChange = 0,
            LowerCase = 1,
            UpperCase = 2
        }

        public Other() {
        }
    }
}
