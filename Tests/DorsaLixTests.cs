/*
 * Checks helpers from DorsaLix and TWS_Constants. CObjectsShrinker prunes an object graph down to
 * named property paths. CCryptingManager round-trips text with AES and DES, IdConstantVisitor
 * rewrites an expression tree, and CAdminRole computes a weight from its roles. Each test builds
 * its own objects, so the tests share no state. Property paths match without regard to case and
 * use dots to reach into child objects.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using DorsaLix;
using TWS_Constants;
using Xunit;

namespace Tests
{
    public class DorsaLixTests
    {
        /// <summary>
        /// This type has a getter-only property and an indexer, and it shows that the shrinker
        /// clears an unlisted settable property without failing on either.
        /// </summary>
        public class CLabelled
        {
            public string Label { get { return "L"; } }
            public string this[int index] { get { return Name; } set { Name = value; } }
            public string Name { get; set; }
        }

        [Fact]
        public void KeepPropertiesClearsTheOthersAlsoInChildren()
        {
            object session = new CAdminSession
            {
                Token = "t",
                Start = DateTime.Now,
                AdminUser = new CAdminUser { Username = "u", Email = "e", InstallType = (EInstallType)3 }
            };

            // "TOKEN" and "adminuser.username" match Token and AdminUser.Username despite their
            // case, and every other property, also inside AdminUser, goes back to its default.
            CObjectsShrinker.KeepProperties(ref session, new[] { "TOKEN", "adminuser.username" });

            var kept = (CAdminSession)session;
            Assert.Equal("t", kept.Token);
            Assert.Equal(default(DateTime), kept.Start);
            Assert.Equal("u", kept.AdminUser.Username);
            Assert.Null(kept.AdminUser.Email);
            // The reset enum equals EInstallType.None, so None must be the enum's zero member.
            Assert.Equal(EInstallType.None, kept.AdminUser.InstallType);
            Assert.False(kept.AdminUser.IsEnabled);
        }

        [Fact]
        public void KeepPropertiesWorksOnEachItemOfAnArrayAndKeepsAWholeChild()
        {
            object companies = new[] { new CCompany { Guid = "g1", Name = "A" }, new CCompany { Guid = "g2", Name = "B" } };
            // On an array each item is pruned on its own, so both Guids are cleared and both Names
            // are kept.
            CObjectsShrinker.KeepProperties(ref companies, new[] { "Name" });
            Assert.Equal(new[] { null, "A", null, "B" }, new[] { ((CCompany[])companies)[0].Guid, ((CCompany[])companies)[0].Name, ((CCompany[])companies)[1].Guid, ((CCompany[])companies)[1].Name });

            object session = new CAdminSession { Token = "t", AdminUser = new CAdminUser { Username = "u", Email = "e" } };
            // Naming a child property alone keeps that child whole, including its Email.
            CObjectsShrinker.KeepProperties(ref session, new[] { "AdminUser" });
            Assert.Null(((CAdminSession)session).Token);
            Assert.Equal("e", ((CAdminSession)session).AdminUser.Email);

            object labelled = new CLabelled { Name = "n" };
            // A name that matches nothing clears every settable property, and the getter-only
            // Label and the indexer don't stop it.
            CObjectsShrinker.KeepProperties(ref labelled, new[] { "Other" });
            Assert.Null(((CLabelled)labelled).Name);
        }

        [Fact]
        public void CryptingGivesTheTextBackAndDependsOnTheKey()
        {
            // The key given to the constructor feeds both ciphers.
            var manager = new CCryptingManager("key-1");
            string aes = manager.CryptAes("Mot de passe é");
            string des = manager.CryptDes("Mot de passe é");

            Assert.Equal("Mot de passe é", manager.UncryptAes(aes));
            Assert.Equal("Mot de passe é", manager.UncryptDes(des));
            Assert.NotEqual("Mot de passe é", aes);
            // A new manager with the same key gives the same cipher text, so encryption is
            // deterministic for a given key and text. Another key gives other text.
            Assert.Equal(aes, new CCryptingManager("key-1").CryptAes("Mot de passe é"));
            Assert.Equal(des, new CCryptingManager("key-1").CryptDes("Mot de passe é"));
            Assert.NotEqual(aes, new CCryptingManager("key-2").CryptAes("Mot de passe é"));
            Assert.NotEqual(des, new CCryptingManager("key-2").CryptDes("Mot de passe é"));
        }

        [Fact]
        public void UncryptOfATextThatIsNoCipherGivesItBack()
        {
            // Text that fails to decrypt, including an empty string, is expected back unchanged
            // rather than as an exception.
            var manager = new CCryptingManager();
            Assert.Equal("plain text!", manager.UncryptAes("plain text!"));
            Assert.Equal("plain text!", manager.UncryptDes("plain text!"));
            Assert.Equal("", manager.UncryptAes(""));
        }

        [Fact]
        public void IdConstantVisitorPutsTheValueInPlaceOfEachDefault()
        {
            // The tree is default(int) + default(int) * 2. With every default replaced by 7 it
            // becomes 7 + 7 * 2 = 21, which the compiled lambda must return.
            var body = Expression.Add(Expression.Default(typeof(int)), Expression.Multiply(Expression.Default(typeof(int)), Expression.Constant(2)));

            var visited = new IdConstantVisitor(7).Visit(body);

            Assert.Equal(21, Expression.Lambda<Func<int>>(visited).Compile()());
        }

        [Fact]
        public void AdminRoleHierarchyWeighsTheRightsByTheRoleNumber()
        {
            // The roles are numbered 3, 2 and 5. "read" has only its second right set, "all" has
            // every right, and "none" has no rights.
            var read = new CRole { Id = (ERole)3 };
            read.Set(false, true, false, false);
            var all = new CRole { Id = (ERole)2 };
            all.SetAll(true);
            var none = new CRole { Id = (ERole)5 };
            none.Set(false, false, false, false);
            var role = new CAdminRole { Roles = new List<CRole> { read, all, none } };

            role.SetHierarchy();

            // The expected weight is written as 2 * 3 + 5 * 2, which is 16 for these three roles.
            // The role with one right is visible, and the role with none is not.
            Assert.Equal(2 * 3 + 5 * 2, role.Hierarchy);
            Assert.True(read.Visible);
            Assert.False(none.Visible);
            // Get returns the same CRole instance for a listed number and null for an unlisted
            // one.
            Assert.Same(all, role.Get((ERole)2));
            Assert.Null(role.Get((ERole)9));
        }
    }
}
