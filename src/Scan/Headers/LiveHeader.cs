/*
 * Header for a connected Kinect 2 that carries no file data: it gets the sensor's unique ID and
 * turns it into a display name by searching the decrypted lines of k2.bin. If the ID is not ready
 * at construction, it subscribes to the sensor's availability events, takes the first non-empty
 * ID, reports the name through onID and drops the subscription.
 */
using Microsoft.Kinect;
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime;
using System.Security.Cryptography;
using ObleVex.Base;

namespace ObleVex.Scan.Headers
{
    internal sealed class LiveHeader : IHeader
    {
        #region private fields
        
        private const string Kinects2File = "kinects2.txt";
        private string[] kinectsInfo = new string[0];        
        private Action<string> onID;
        private string id;
        private IDisposable unsubscriber = Disposable.Empty;
        #endregion

        public LiveHeader(Action<string> onID)
        {
            var encrypted = default(byte[]);

            this.onID = onID;
            // Only IOException is caught, so a missing file leaves kinectsInfo empty and every ID
            // gets the default name; decryption errors still propagate.
            try
            {
                encrypted = File.ReadAllBytes("k2.bin");     
                kinectsInfo = Decrypt(encrypted);
            }
            catch (IOException) { }
            
            var sensor = KinectSensor.GetDefault();
            // Goes through the ID setter, which already sets Name and calls onID during
            // construction when the ID is non-empty.
            ID = sensor.UniqueKinectId;
            if (!string.IsNullOrEmpty(ID)) 
                Name =  string.IsNullOrEmpty(Name = kinectsInfo.SingleOrDefault(line => line.Contains(ID))) ? "Default Kinect 2" : Name.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries).First();
            else
            {
                // Each availability change re-reads UniqueKinectId on the task pool, so onID may
                // run on a task-pool thread.
                var source = Observable.FromEventPattern<IsAvailableChangedEventArgs>(sensor, "IsAvailableChanged").DoWhile(() => string.IsNullOrEmpty(ID));
                var subject = source.Select(args => sensor.UniqueKinectId).ObserveOn(TaskPoolScheduler.Default);
                var observer = Observer.Create<string>(id => ID = id);
                unsubscriber =  subject.Subscribe(observer);
            }
        }

        public string Name
        { 
            get; 
            private set; 
        }
        public string ID
        { 
            get { return id; } 
            private set 
            {
                // Only the first non-empty value is accepted. Name is the first tab-separated
                // field of the single line holding the ID (a line Left<tab>ABC gives Left); no
                // match gives "Default Kinect 2", and more than one match throws from
                // SingleOrDefault.
                if(string.IsNullOrEmpty(id) && ! string.IsNullOrEmpty(value))
                {
                    id = value;
                    Name = string.IsNullOrEmpty(Name = kinectsInfo.SingleOrDefault(line => line.Contains(ID))) ? "Default Kinect 2" : Name.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries).First();
                    onID(Name);
                    unsubscriber.Dispose();
                }
            } 
        }
        /// <summary>
        /// Size 0 and the empty ToBytes and FromBytes mean nothing is stored for a live sensor.
        /// </summary>
        public int Size 
        { 
            get { return 0; } 
        }
        public ImageResolution Resolution 
        { 
            get { return ImageResolution.R1920x1080; } 
        }
        public SynchronizationInfo SyncInfo 
        { 
            get { return new SynchronizationInfo(); } 
        }
        public byte[] ToBytes()
        {
            return new byte[0];
        }
        public void FromBytes(byte[] bytes)
        {            
        }

        private string[] Decrypt(byte[] bytes)
        {
            var content = Enumerable.Empty<string>().ToArray();              
            // The decoded key is padded with zero bytes to 16 when shorter and left as is when
            // longer; the IV is the bytes 0 to 15.
            using (var algo = new RijndaelManaged() { Key = Convert.FromBase64String("KEYPLACEHOLDER00").Concat(Enumerable.Repeat(byte.MinValue, Math.Sign(16 - Convert.FromBase64String("KEYPLACEHOLDER00").Length) > 0 ? Math.Abs(16 - Convert.FromBase64String("KEYPLACEHOLDER00").Length) : 0)).ToArray(), IV = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray() }) 
            {
                var decryptor = algo.CreateDecryptor(algo.Key, algo.IV);
                using(var ms = new MemoryStream(bytes))
                {
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        // The text is split on Environment.NewLine with blank lines dropped,
                        // giving one entry per line.
                        using (var sr = new StreamReader(cs))
                            content = sr.ReadToEnd().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }
            }           
            return content;
        }
    }
}
