/*
 * Drives PoolManager and the component lifecycle through the test host. PoolManager moves
 * GameObjects between a pool list and an in-use list, reparenting and toggling them. The lifecycle
 * test traces Awake, OnEnable, Start and deferred destruction through the captured log.
 */
using System.Collections.Generic;
using HotFix_Project;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EngineCoreTests : GameTest
    {
        [Fact]
        public void PoolManager_moves_objects_in_and_out_of_use()
        {
            var manager = new GameObject("Pool").AddComponent<PoolManager>();
            Assert.Same(manager, PoolManager._Instance);
            var poolRoot = new GameObject("PoolRoot").transform;
            var useRoot = new GameObject("UseRoot").transform;
            List<GameObject> pool = manager.CreateList(), used = manager.CreateList();
            var a = new GameObject("a");
            var b = new GameObject("b");
            used.Add(a);
            used.Add(b);

            // RemoveToPool takes the first used object (a here), deactivates it and parents it
            // under poolRoot; once b is moved by reference too, the empty used list yields null.
            Assert.Same(a, manager.RemoveToPool(pool, used, poolRoot));
            Assert.False(a.activeSelf);
            Assert.Same(poolRoot, a.transform.parent);
            manager.RemoveToPoolGo(pool, used, poolRoot, b);
            Assert.Empty(used);
            Assert.Null(manager.RemoveToPool(pool, used, poolRoot));

            // With a and b pooled, CreateFromPool hands back a, reactivates it under useRoot and
            // leaves b in the pool.
            Assert.Same(a, manager.CreateFromPool(pool, used, useRoot, "unused"));
            Assert.True(a.activeInHierarchy);
            Assert.Same(useRoot, a.transform.parent);
            Assert.Equal(new[] { b }, pool);
            Assert.Equal(new[] { a }, used);
        }

        [Fact]
        public void Components_wake_on_add_and_start_before_their_first_frame()
        {
            var go = new GameObject("Hot");
            go.AddComponent<RegistHotMainBeHaviour>();
            Assert.Equal(new[] { "Error: Awake 测试", "Log: OnEnable" }, Logs);
            // Start runs on the first frame after the add and only then; the second frame adds no
            // line.
            Host.Frame();
            Assert.Equal("Error: start 初始化", Logs[2]);
            Host.Frame();
            Assert.Equal(3, Logs.Count);

            go.SetActive(false);
            go.SetActive(true);
            Assert.Equal("Log: OnEnable", Logs[3]);
            // Destroy is deferred: the object stays alive until the next frame, after which it
            // compares equal to null through the engine's overloaded operator while the reference
            // itself is still not null.
            Object.Destroy(go);
            Assert.True(go);
            Host.Frame();
            Assert.False(go);
            Assert.True(go is null == false && go == null);
        }
    }
}
