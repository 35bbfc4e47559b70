/*
 * Routes the SDK's single image callback to the camera that owns each device handle. Init wraps
 * the static handler in a delegate held in a static field, so it stays reachable while native code
 * holds it, and registers it only once. Add maps a handle to its QyCamera and keeps the first
 * camera added for that handle.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CarParking.Service.Device.SDK
{
    public class QyPlateRecieve
    {
        private static QySDK.FGetImageCB2 fGetImageCB2; // 臻识抓拍回调
        private static Dictionary<int, QyCamera> cameraArray;
        public static bool Init()
        {
            if (fGetImageCB2 == null)
            {
                fGetImageCB2 = new QySDK.FGetImageCB2(FGetImageCB2);
                QySDK.Net_RegImageRecv2(fGetImageCB2);
            }
            return true;
        }
        public static void Add(int handle, QyCamera camera)
        {
            if (cameraArray == null)
            {
                cameraArray = new Dictionary<int, QyCamera>();
            }
            if (!cameraArray.ContainsKey(handle))
            {
                cameraArray.Add(handle, camera);
            }
        }

        #region 回调函数

        private static int FGetImageCB2(int tHandle, uint uiImageId, ref QySDK.T_ImageUserInfo2 tImageInfo, ref QySDK.T_PicInfo tPicInfo)
        {
            string strPlate = Encoding.Default.GetString(tImageInfo.szLprResult).Replace("\0", "");
           
            // Results for handles that were never added are dropped.
            if (cameraArray.ContainsKey(tHandle))
            {
                cameraArray[tHandle].FGetImageCB2(tHandle, uiImageId, ref tImageInfo, ref tPicInfo);
            }
            

            return 0;
        }

        #endregion
    }
}
