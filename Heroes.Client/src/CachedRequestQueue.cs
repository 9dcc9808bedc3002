/*
 * Runs keyed asynchronous requests one at a time and caches each result by id, so each id is
 * fetched once. A caller whose id is already cached gets its answer at once. Any other caller is
 * added to that id's waiters, and the first waiter also queues a request. When that request
 * completes, its response is cached, every waiter is notified and the next queued request starts.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.NetworkFramework;
using UnityEngine;

class CachedRequestQueue<TResult>  where TResult : class
{
    /// <summary>
    /// Counts running requests. ProcessPendingRequests starts a request only when this is zero, so
    /// the count stays at zero or one.
    /// </summary>
    private int _activeRequests = 0;

    private Dictionary<string, TResult> _cache = new Dictionary<string, TResult>();
    private Dictionary<string, List<Action<TResult>>> _spawnedRequests = new Dictionary<string, List<Action<TResult>>>();

    private Queue<Action> _pendingRequests = new Queue<Action>();

    private class CacheState
    {
        public TResult Result;
        public List<Action<TResult>> WaitingResults;
    }

    public CachedRequestQueue()
    {
    }

    private void AddPendingRequest(string id, Action<Action<TResult>> onExecuteRequest)
    {
        // The queued action calls the caller's request starter and passes it a completion
        // callback. That callback must run only once, because a second call would try to add the
        // same cache key again.
        _pendingRequests.Enqueue(() =>
        {
            onExecuteRequest((TResult response) =>
            {
                _activeRequests--;

                // A null response is cached as well, so later callers for that id get null without
                // a new request.
                _cache.Add(id, response);

                foreach (Action<TResult> res in _spawnedRequests[id])
                {
                    res(response);
                }

                ProcessPendingRequests();
            });
        });
    }

    private void ProcessPendingRequests()
    {
        if (_pendingRequests.Count > 0 && _activeRequests == 0)
        {
            Action request = _pendingRequests.Dequeue();

            _activeRequests++;

            request();
        }
    }

    public void MakeCachedRequest(string id, Action<Action<TResult>> onExecuteRequest, Action<TResult> onHasResult)
    {
        TResult result;

        if (!_cache.TryGetValue(id, out result))
        {
            List<Action<TResult>> spawnedRequests;

            if(!_spawnedRequests.TryGetValue(id, out spawnedRequests))
            {
                spawnedRequests = new List<Action<TResult>>();
                _spawnedRequests.Add(id, spawnedRequests);
            }

            // An empty waiter list means no request for this id is queued or running, so this
            // caller queues one.
            if (spawnedRequests.Count == 0)
            {
                spawnedRequests.Add(onHasResult);

                AddPendingRequest(id, onExecuteRequest);
            }
            else
            {
                spawnedRequests.Add(onHasResult);
            }

            ProcessPendingRequests();
        }
        else
        {
            onHasResult(result);
        }
    }
}
