/*
 * Stores application settings as named values under one fixed key in the current user's registry
 * hive. Each call opens that key through CreateSettingsKey, creating it if absent, does one read
 * or write and disposes it, so nothing is cached. Typed accessors build on the string ones.
 * Booleans and integers are stored as their ToString text, colors as "R,G,B" without alpha, and
 * images as base64-encoded PNG.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Drawing;

namespace FractalGenerator {
    public sealed class Settings {
        #region Private Fields
        /// <summary>
        /// Private constructor: the class has only static members.
        /// </summary>
        private Settings() {
        }
        #endregion

        public const string FRACTAL_NAME = "Ultimate Fractal";
        public const string FRACTAL_VERSION = "1.1";
        public const string FRACTAL_NAME_VERSION = "Ultimate Fractal 1.1";
        public const int DEFAULT_RESOLUTION = 180;
        
        private const string hkcuKey = @"SOFTWARE\Pribero\" + FRACTAL_NAME_VERSION;
        
        public const string KEY_REGISTRATIONNAME = "RegistrationName";
        public const string KEY_REGISTRATIONKEY = "RegistrationKey";
        public const string KEY_LANGUAGE = "Language";
        public const int LANGUAGE = 0;
        public const string KEY_FRACTAL_TYPE ="Fractal Type";
        public const string KEY_MANDELBROT = "Mandelbrot";
        public const string KEY_JULIA = "Julia";
                
        #region RegistryKeyHandling
        /// <summary>
        /// An exception while opening is treated like a missing key. A missing key is then created
        /// even for read access, and CreateSubKey returns a writable key whatever was asked; a
        /// failure while creating propagates to the caller.
        /// </summary>
        private static RegistryKey CreateSettingsKey(bool writable){
            RegistryKey currentUser = Registry.CurrentUser;
            RegistryKey registryKey = null;
            try{
                
                registryKey = currentUser.OpenSubKey(hkcuKey, writable);
            }catch(System.Exception ){
                registryKey = null;
            }
            // If the key wasn't found, then create it.
            if(registryKey == null){
                try{
                    registryKey = currentUser.CreateSubKey(hkcuKey);
                    
                }catch(System.Exception){
                    throw;
                }
            }
            return registryKey;
        }
        #endregion

        #region CommonOperations
        public static void Delete(string key) {
            using (RegistryKey hkcu = CreateSettingsKey(true)) {
                // Passing false makes deleting an absent name a no-op instead of an error.
                hkcu.DeleteValue(key, false);
            }
        }
        
        public static void Delete(string[] keys) {
            using (RegistryKey hkcu = CreateSettingsKey(true)) {
                foreach(string key in keys){
                    hkcu.DeleteValue(key, false);
                }
            }
        }
        
        public static object GetObject(string key) {
            using (RegistryKey hkcu = CreateSettingsKey(false)) {
                // Returns null when the name is absent.
                return hkcu.GetValue(key);
            }
        }	
        
        public static object GetObject(string key, object defaultValue) {
            using (RegistryKey hkcu = CreateSettingsKey(false)) {
                return hkcu.GetValue(key, defaultValue);
            }
        }	
        
        public static void SetObject(string key, object value) {
            using (RegistryKey hkcu = CreateSettingsKey(true)) {
                hkcu.SetValue(key, value);
            }
        }

        #endregion

        #region SetGetFunctions
        /// <summary>
        /// Casts, so a stored value of a non-string type throws InvalidCastException.
        /// </summary>
        public static string GetString(string key) {
            return (string)GetObject(key);
        }	
        
        public static string GetString(string key, string defaultValue) {
            return (string)GetObject(key, defaultValue);
        }
        
        public static void SetString(string key, string value) {
            SetObject(key, value);
        }

        /// <summary>
        /// Without a default, a missing value reaches Boolean.Parse as null and throws; GetInt32
        /// behaves the same way.
        /// </summary>
        public static bool GetBoolean(string key) {
            return Boolean.Parse(GetString(key));
        }

        public static bool GetBoolean(string key, bool defaultValue) {
            // The default is turned into text and parsed back, so a missing value returns it
            // unchanged; stored text other than "True" or "False" (case-insensitive) throws.
            return Boolean.Parse(GetString(key, defaultValue.ToString()));
        }

        public static void SetBoolean(string key, bool value) {
            SetString(key, value.ToString());
        }

        public static int GetInt32(string key) {
            return int.Parse(GetString(key));
        }
        
        public static int GetInt32(string key, int defaultValue) {
            return int.Parse(GetString(key, defaultValue.ToString()));
        }
        
        public static void SetInt32(string key, int value) {
            SetString(key, value.ToString());
        }

        /// <summary>
        /// Reads text such as "255,128,0". A missing value yields the default's channels, and any
        /// parse or range error also returns defaultValue; since alpha is never stored, results are
        /// opaque.
        /// </summary>
        public static Color GetColor(string key, Color defaultValue) {
            string clr;
            string[] color;
            Color result;
            try {
                clr = GetString(key, defaultValue.R.ToString() + "," + defaultValue.G.ToString() + ","
                 + defaultValue.B.ToString());
                color = clr.Split(',');
                result = Color.FromArgb(int.Parse(color[0]), int.Parse(color[1]), int.Parse(color[2]));
            }
            catch {
                result = defaultValue;
            }
            return result;
        }

        public static void SetColor(string key, Color value) {
            SetString(key, value.R.ToString() + "," + value.G.ToString() + "," + value.B.ToString());
        }

        /// <summary>
        /// Decodes base64 text into an image; a missing value or undecodable data makes the catch
        /// return null.
        /// </summary>
        public static Image GetImage(string key) {
            try {
                string str;
                byte[] bytCodeImage;
                MemoryStream m;
                Image img;
                str = GetString(key);
                bytCodeImage = Convert.FromBase64String(str);
                m = new MemoryStream(bytCodeImage);
                // GDI+ may need the source stream for the lifetime of an image read from it, so a
                // copy is returned and the stream can be closed.
                using (Image stored = Image.FromStream(m)) {
                    img = new Bitmap(stored);
                }
                m.Close();
                return img;
            }
            catch (Exception){
            }
            return null;
        }

        public static void SetImage(string key, Image thumb) {
            // A null image is stored as an empty string rather than deleting the value.
            if (thumb == null) {
                SetString(key, "");
                return;
            }
            // Save errors are swallowed, leaving the previously stored value in place.
            try {
                MemoryStream m = new MemoryStream();
                thumb.Save(m, System.Drawing.Imaging.ImageFormat.Png);
                byte[] bytImage = m.GetBuffer();
                string strImage = Convert.ToBase64String(bytImage);
                SetString(key, strImage);
                m.Close();
            }
            catch (Exception) {
            }
        }
        #endregion
    }
}
