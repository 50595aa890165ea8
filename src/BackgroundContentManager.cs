using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Threading;

namespace BrariRa.Pong
{
    /// <summary>
    /// A helper singleton class for loading XNA resources in the background.
    /// It handles a queue of loading, and three threads, one for each core of 360.
    /// </summary>
    public class BackgroundContentManager
    {
        /// <summary>
        /// Static instance of this object
        /// </summary>
        public static BackgroundContentManager Instance;

        /// <summary>
        /// Private, Content manager to load content in this object.
        /// </summary>
        private ContentManager Content;

        /// <summary>
        /// Internal queue of items to be loaded in a background thread
        /// </summary>
        private Queue<LoadItem> queue;

        /// <summary>
        /// State variable maintaining whether each core is currently in use
        /// </summary>
        private bool[] usingCore = new bool[] { false, false, false, false, false, false };

        /// <summary>
        /// Contains which cores are available to be used in this class.
        /// </summary>
        private int[] availableThreads;

        /// <summary>
        /// Taken by each worker thread around its load, so two workers never use the
        /// ContentManager, which is not thread safe, at the same time.
        /// </summary>
        private readonly object workerLock = new object();

        /// <summary>
        /// Tells whether this class is currently loading items or is done with them
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// How many files have been queued to load
        /// </summary>
        private int numFilesTotal;

        /// <summary>
        /// How many files have been loaded already.
        /// </summary>
        private int numFilesLoaded;

        /// <summary>
        /// Sets up the static singleton instance of this class.
        /// Call this once per Game with a distinct ContentManager as soon as one is available.
        /// </summary>
        /// <param name="contentToClone">ContentManager to be used for threaded loading</param>
        /// <param name="availableThreads">Which hardware threads are available to use</param>
        public static void Initialize(ContentManager contentToClone, int[] availableThreads)
        {
            // Each entry must be 1, 3, 4 or 5; any other value throws. A valid array replaces
            // Instance once per entry, so the last pass wins and every pass wraps the same array.
            for (int i = 0; i < availableThreads.Length; i++)
            {
                if (availableThreads[i] > 0 && availableThreads[i] < 6 && availableThreads[i] != 2)
                {
                    // The new ContentManager shares the service provider and root directory but
                    // keeps its own cache, so assets loaded here belong to this manager alone.
                    Instance = new BackgroundContentManager(
                        new ContentManager(contentToClone.ServiceProvider, contentToClone.RootDirectory),
                        availableThreads);
                }
                else
                {
                    throw new Exception("You passed an illegal thread");
                }
            }                
        }

        /// <summary>
        /// Construct a manager
        /// </summary>
        /// <param name="content">ContentManager to use, both for loading and unloading!</param>
        private BackgroundContentManager(ContentManager content, int[] availableThreads)
        {
            // This ContentManager is used both by the worker threads and by LoadTexture on the
            // caller's thread.
            this.Content = content;
            this.queue = new Queue<LoadItem>();
            // usingCore is indexed by the hardware thread number itself, not by position in
            // availableThreads. That is why it has six slots, covering numbers 0 to 5.
            for (int i = 0; i < usingCore.Length; i++)
            {
                this.usingCore[i] = false;
            }
            this.availableThreads = availableThreads;

            this.numFilesLoaded = 0;
            this.numFilesTotal = 0;
        }

        /// <summary>
        /// Periodically checks to see if there is an item to be loaded, and begins loading it if so.
        /// </summary>
        /// <param name="gameTime">GameTime stuffs</param>
        public void Update(GameTime gameTime)
        {
            // Determine whether the loading thread counter exceeds the max
            bool canLoad = false;
            // With an empty availableThreads, allFinished stays true and canLoad stays false, so
            // nothing is started and loading ends as soon as the queue is empty.
            bool allFinished = true;
            lock (usingCore)
            {
                // Both flags are read under the same lock that ThreadLoad takes to clear its slot,
                // so a worker finishing mid-scan can't leave the two flags out of step.
                for (int i = 0; i < availableThreads.Length; i++)
                {
                    // We can only load another item if at least one thread is available.
                    canLoad = canLoad || (usingCore[availableThreads[i]] == false);

                    // We are only finished when all threads say they're finished
                    allFinished = allFinished && (usingCore[availableThreads[i]] == false);
                }

                // At most one item is started per Update call, so a queue of N items needs at
                // least N frames to drain, even with every core idle.
                if (this.queue.Count != 0 && canLoad != false)
                {
                    int thread = -1;
                    // The scan picks the first free core in availableThreads order. canLoad
                    // guarantees it finds one, so thread is never left at -1 here.
                    for (int i = 0; i < availableThreads.Length; i++)
                    {
                        if (!usingCore[availableThreads[i]])
                        {
                            thread = availableThreads[i];
                            break;
                        }
                    }
                    LoadItem item = queue.Dequeue();
                    // The lambda captures the locals item and thread, which are fresh for each
                    // Update call, so each worker gets its own values.
                    Thread t = new Thread(() => ThreadLoad(item,thread));                        
                    // The slot is marked busy before Start, still under the lock, so the next
                    // Update can't hand the same core to a second item.
                    usingCore[thread] = true;
                    t.Start();
                }
                else if (this.queue.Count == 0)
                {
                    // isLoading is cleared only once the queue is empty and every core is idle, so
                    // IsLoading stays true until the last worker has released its slot.
                    if (allFinished) isLoading = false;
                }
            }
        }

        /// <summary>
        /// Items that are loaded into the queue.
        /// </summary>
        private struct LoadItem
        {
            // Only a texture for now.

            /// <summary>
            /// Name of the resource to be loaded
            /// </summary>
            public readonly string Name;

            /// <summary>
            /// Type of the resource to be loaded.
            /// </summary>
            public readonly ContentType Type;

            public LoadItem(string name, ContentType type)
            {
                this.Name = name;
                this.Type = type;
            }
        }

        /// <summary>
        /// Types of items that can be loaded in the background.
        /// </summary>
        private enum ContentType { Texture2D }

        /// <summary>
        /// Enqueues a texture to eventually be loaded in this class.
        /// </summary>
        /// <param name="name">Resource path</param>
        public void EnqueueTextureLoading(string name)
        {
            // isLoading is set at once, so IsLoading reports true before the next Update has
            // started any worker for this item.
            isLoading = true;
            LoadItem item = new LoadItem(name, ContentType.Texture2D);
            queue.Enqueue(item);
            numFilesTotal++;
        }

        /// <summary>
        /// Synchronously loads a texture
        /// </summary>
        /// <param name="name">Resource path + name</param>
        /// <returns>Newly loaded Texture2D</returns>
        public Texture2D LoadTexture(string name)
        {
            Texture2D tex;
            // The lock on Content keeps this caller from loading at the same moment as another
            // LoadTexture call on the same manager.
            lock (Content)
            {
                tex = Content.Load<Texture2D>(name);
            }
            return tex;
        }

        /// <summary>
        /// Loads a resource on a named thread.
        /// </summary>
        /// <param name="item">LoadItem describing the resource to load</param>
        /// <param name="thread">Which thread out of [1 to 5] to present to the background thread.</param>
        private void ThreadLoad(LoadItem item, int thread)
        {
            ContentType type = item.Type;
            switch(type)
            {
                case ContentType.Texture2D:
                    {
                        // The loaded texture is not kept here. A later Content.Load with the same
                        // name returns the asset this ContentManager has cached. The count is
                        // raised under the workers' lock, so workers finishing together all count.
                        // Workers do not take LoadTexture's lock: on MonoGame a worker's texture is
                        // made on the game's own thread, which would then wait on the worker.
                        try
                        {
                            lock (workerLock)
                            {
                                Content.Load<Texture2D>(item.Name);
                                numFilesLoaded++;
                            }
                        }
                        catch (ContentLoadException)
                        {
                            // A missing asset is not counted; LoadTexture throws for it when it
                            // is asked for.
                        }
                        break;
                    }
            }
            // The core is freed once the load has returned or failed, so IsLoading can turn false.
            lock (usingCore)
            {
                usingCore[thread] = false;
            }
        }

        /// <summary>
        /// Get rid of eveyrthing. Goes synchronous until everything stops.
        /// </summary>
        public void Kill()
        {
            // Queued items that have not started are dropped. The loop then keeps polling until
            // workers already running have released their cores.
            queue.Clear();
            while (IsLoading)
                Update(new GameTime());
        }

        /// <summary>
        /// Gets whether items are still being loaded. As long as this is true, don't try to use stuff.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
        }

        /// <summary>
        /// Gets the total number of files to load in this cycle
        /// </summary>
        public int NumFilesTotal
        {
            get { return numFilesTotal; }
        }

        /// <summary>
        /// Gets the number of currently loaded files.
        /// </summary>
        public int NumFilesLoaded
        {
            get { return numFilesLoaded; }
        }
    }
}
