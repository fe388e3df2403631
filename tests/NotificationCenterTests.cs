/*
 * Exercises the shared NotificationCenter.defaultCenter. Observers added under a name are called
 * in the order they were added, once per registration, and get the posted name and user info. A
 * removal takes away one registration at a time. Each test uses its own notification names, so
 * observers left on the shared center from one test are never called by the other's posts.
 */
using System.Collections.Generic;
using com.dormetro.general_lib;
using Xunit;

// NotificationCenter and IW_CONFIG_DATA are process-wide and have no locking.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.dormetro.tests
{
    public class NotificationCenterTests
    {
        [Fact]
        public void A_post_reaches_each_observer_of_its_name_as_often_as_it_was_added()
        {
            NotificationCenter center = NotificationCenter.defaultCenter;
            List<string> calls = new List<string>();
            NotificationCenter.NotificationObserver first = (name, sender, userInfo) => calls.Add("first " + name + " " + userInfo);
            NotificationCenter.NotificationObserver second = (name, sender, userInfo) => calls.Add("second " + name + " " + userInfo);
            center.addNotificationObserver("TestPost", first);
            center.addNotificationObserver("TestPost", second);
            // Adding the same delegate twice registers it twice, so one post calls it twice.
            center.addNotificationObserver("TestPost", second);
            center.addNotificationObserver("TestOther", first);

            // The TestOther registration of first must not be called by this post.
            center.postNotification("TestPost", this, 7);

            Assert.Equal(new[] { "first TestPost 7", "second TestPost 7", "second TestPost 7" }, calls);
        }

        [Fact]
        public void After_its_last_observer_is_removed_a_post_calls_nothing()
        {
            NotificationCenter center = NotificationCenter.defaultCenter;
            int calls = 0;
            NotificationCenter.NotificationObserver observer = (name, sender, userInfo) => calls++;
            center.addNotificationObserver("TestRemove", observer);
            center.addNotificationObserver("TestRemove", observer);

            center.removeNotificationObserver("TestRemove", observer);
            center.postNotification("TestRemove", this, null);
            // Only one of the two registrations was removed, so the post still calls the observer
            // once.
            Assert.Equal(1, calls);

            center.removeNotificationObserver("TestRemove", observer);
            center.postNotification("TestRemove", this, null);
            // The second removal takes the last registration, so the count stays at 1.
            Assert.Equal(1, calls);
        }
    }
}
