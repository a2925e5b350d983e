/*
 * Plays the visual and audio side of board events: clearing a tile, collapsing and refilling
 * columns, purges, boss attacks and deaths, vault bursts and water dousing. Most Perform methods
 * start tweens and coroutines on the slots of a SlotAnimation and return at once, so the calling
 * code keeps running while the animation plays. Coroutines that must finish before the board moves
 * on raise the shared animationWaitCounter when they start and lower it when they end; each
 * increment is paired with one decrement. A few end steps change game state once an animation
 * lands, such as igniting a slot, recolouring a vault target or deactivating a purged slot. The
 * file also holds small helpers for drop sounds, the random tile colour pool and counting tiles on
 * the board.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class M3Board : MonoBehaviour {
    /// <summary>
    /// Chooses one clear animation, and sometimes a sound, from the override values rather than the
    /// slot's current state, so a caller can animate what the slot was before it changed. The
    /// checks run top to bottom and the first match wins. Any combination not listed plays nothing.
    /// The slot itself is still read for zombie type, fire age, boss data, vault colour and, in the
    /// Super branch, its basic colour.
    /// </summary>
    private void AnimateSlotClear(M3Slot slot, float delay, M3Slot.SlotType overrideType, M3Slot.BasicSlotType overrideBasicType, M3Slot.SpecialSlotType overrideSpecialType,
        M3Slot.ConflictSlotType overrideConflictType, M3Slot.CrateConditionLevel overrideCrateCondition, bool overrideColoured, bool overrideIsFlipped) {
        //Animate clear properly
        if (overrideColoured) {
            // A coloured clear wins over every other override, so a coloured tile always gets the
            // break animation for its colour. Basic types not named here fall through to the wood
            // break.
            if (overrideBasicType == M3Slot.BasicSlotType.Ammo) {
                AnimateSlot(slot, "ammo_break", delay, "BoardAnimations");
            } else if (overrideBasicType == M3Slot.BasicSlotType.Food) {
                AnimateSlot(slot, "food_break", delay, "BoardAnimations");
            } else if (overrideBasicType == M3Slot.BasicSlotType.Gas) {
                AnimateSlot(slot, "gas_break", delay, "BoardAnimations");
            } else if (overrideBasicType == M3Slot.BasicSlotType.Armor) {
                AnimateSlot(slot, "scrap_break", delay, "BoardAnimations");
            } else if (overrideBasicType == M3Slot.BasicSlotType.Water) {
                AnimateSlot(slot, "water_break", delay, "BoardAnimations");
            } else {
                AnimateSlot(slot, "wood_break", delay, "BoardAnimations");
            }
        } else if (overrideType == M3Slot.SlotType.Special && overrideSpecialType == M3Slot.SpecialSlotType.Ingredient) {
            AnimateSlot(slot, "survivor_rescue", delay, "BoardAnimations");
            AudioController.Main.PlaySound("survivor_escape");
        } else if (overrideType == M3Slot.SlotType.Special && overrideSpecialType == M3Slot.SpecialSlotType.Crucible) {
            AnimateSlot(slot, overrideIsFlipped ? "party_zombie_death_rw" : "party_zombie_death", delay, "BoardAnimations");
        } else if(overrideType == M3Slot.SlotType.Conflict && overrideConflictType == M3Slot.ConflictSlotType.Zombie) {
            // Every zombie death is shown with a bullet hit and a gunshot, except an old fire
            // zombie, which disintegrates on its own.
            bool animateBullet = true;
            if (slot.ZombieType == HordeSpawnTile.ZombieType.Normal) {
                AnimateSlot(slot, overrideIsFlipped ? "zombie_limper_death_reverse" : "zombie_limper_death", delay, "BoardAnimations");
            } else if (slot.ZombieType == HordeSpawnTile.ZombieType.Walker) {
                AnimateSlot(slot, overrideIsFlipped ? "zombie_death_reverse" : "zombie_death", delay, "BoardAnimations");
            } else if (slot.ZombieType == HordeSpawnTile.ZombieType.Frost) {
                AnimateSlot(slot, overrideIsFlipped ? "zombie_frost_death" : "zombie_frost_death", delay, "BoardAnimations");
            } else if (slot.ZombieType == HordeSpawnTile.ZombieType.Armored) {
                AnimateSlot(slot, overrideIsFlipped ? "riot_death_rw" : "riot_death", delay, "BoardAnimations");
            } else if (slot.ZombieType == HordeSpawnTile.ZombieType.Fire) {
                // A fire zombie whose age is 0, 1 or 2 dies normally. From age 3 it plays the
                // disintegrate animation and skips the bullet.
                if(slot.FireZombieAge < 3) {
                    AnimateSlot(slot, overrideIsFlipped ? "zombie_fire_death_reverse" : "zombie_fire_death", delay, "BoardAnimations");
                } else {
                    AnimateSlot(slot, overrideIsFlipped ? "zombie_fire_disintegrate_reverse" : "zombie_fire_disintegrate", delay, "BoardAnimations");
                    animateBullet = false;
                }
            }

            if(animateBullet) {
                BoardAnimationController.Main.AddAnimation("bullet", slot.transform.localPosition, delay, true, "BoardAnimations");
                AudioController.Main.PlaySound("gunshot_glass");
            }
        } else if (overrideType == M3Slot.SlotType.Conflict && overrideConflictType == M3Slot.ConflictSlotType.Crate) {
            // Only these three crate conditions have a break animation. The cracked crate plays
            // the big crate sound and the other two play the small one.
            if (overrideCrateCondition == M3Slot.CrateConditionLevel.Cracked) {
                AnimateSlot(slot, "crate_cracked_break", delay, "BoardAnimations");
                AudioController.Main.PlaySound("crate_big");
            } else if(overrideCrateCondition == M3Slot.CrateConditionLevel.Scratched) {
                AnimateSlot(slot, "crate_scratched_break", delay, "BoardAnimations");
                AudioController.Main.PlaySound("crate_small");
            } else if(overrideCrateCondition == M3Slot.CrateConditionLevel.Pristine) {
                AnimateSlot(slot, "crate_pristine_break", delay, "BoardAnimations");
                AudioController.Main.PlaySound("crate_small");
            }
        } else if (overrideType == M3Slot.SlotType.Conflict && overrideConflictType == M3Slot.ConflictSlotType.Debris) {
            AnimateSlot(slot, "debris_break", delay, "BoardAnimations");
        } else if (overrideType == M3Slot.SlotType.Conflict && overrideConflictType == M3Slot.ConflictSlotType.Boss) {
            // A boss that still has health only plays its hurt reaction, which does not take the
            // delay argument. The death sequences below run only at zero or less.
            if (slot.BossHealth > 0) {
                slot.DoBossHurtAnimation();
            } else {
                if (slot.BossType == M3Slot.BossEnemyType.Tank) {
                    // Each boss death animation is placed by its own offsets and scale.
                    // PauseForBossDeath then pauses objectives for the whole sequence and removes
                    // the animation afterwards.
                    var deathAnimation = AnimateSlot(slot, "Orc Death", delay, "BossAnimations", true);
                    deathAnimation.aeAnimator.XOffset = 0.5f;
                    deathAnimation.aeAnimator.YOffset = 0.5f;
                    deathAnimation.aeAnimator.Scale = 0.6f;

                    StartCoroutine(PauseForBossDeath(deathAnimation, 1.0f, 2.0f, 1.0f));
                } else if (slot.BossType == M3Slot.BossEnemyType.Icy) {
                    var deathAnimation = AnimateSlot(slot, "Ice Dragon Death", delay, "MinibossAnimations", true);
                    deathAnimation.aeAnimator.XOffset = 0.375f;
                    deathAnimation.aeAnimator.YOffset = 0.675f;
                    deathAnimation.aeAnimator.Scale = 1.0f;

                    StartCoroutine(PauseForBossDeath(deathAnimation, 1.0f, 2.0f, 1.0f));
                } else if (slot.BossType == M3Slot.BossEnemyType.Drake) {
                    var deathAnimation = AnimateSlot(slot, "Fire Dragon Death", delay, "FirebossAnimations", true);
                    deathAnimation.aeAnimator.XOffset = 0.5f;
                    deathAnimation.aeAnimator.YOffset = 0.6f;
                    deathAnimation.aeAnimator.Scale = 1.0f;

                    StartCoroutine(PauseForBossDeath(deathAnimation, 1.0f, 2.0f, 1.0f));
                }                
            }
        } else if (overrideType == M3Slot.SlotType.Conflict && overrideConflictType == M3Slot.ConflictSlotType.Vault) {
            //Play Vault explode animation here
            var anim = AnimateSlot(slot, "vault_break", delay, "BoardAnimations");
            // The vault break sprite is tinted with the vault's colour, so one animation serves
            // every colour.
            anim.animator.GetComponent<SpriteRenderer>().color = slot.GetActualVaultColor();
            
            AudioController.Main.PlaySound("vault_explode");
        } else if (overrideType == M3Slot.SlotType.Special && overrideSpecialType == M3Slot.SpecialSlotType.Super) {
            //Play Super explode animation here
            AnimateSlot(slot, "special_break", delay, "BoardAnimations");
            // A Super tile plays the generic special burst plus the break for its own colour. The
            // colour is read from the slot and not from the overrides, which is why callers can
            // pass any basic type here.
            if (slot.BasicType == M3Slot.BasicSlotType.Ammo) {
                AnimateSlot(slot, "ammo_break", delay, "BoardAnimations");
            } else if (slot.BasicType == M3Slot.BasicSlotType.Food) {
                AnimateSlot(slot, "food_break", delay, "BoardAnimations");
            } else if (slot.BasicType == M3Slot.BasicSlotType.Gas) {
                AnimateSlot(slot, "gas_break", delay, "BoardAnimations");
            } else if (slot.BasicType == M3Slot.BasicSlotType.Armor) {
                AnimateSlot(slot, "scrap_break", delay, "BoardAnimations");
            } else if (slot.BasicType == M3Slot.BasicSlotType.Water) {
                AnimateSlot(slot, "water_break", delay, "BoardAnimations");
            } else {
                AnimateSlot(slot, "wood_break", delay, "BoardAnimations");
            }
        } else if (overrideType == M3Slot.SlotType.Conflict && overrideConflictType == M3Slot.ConflictSlotType.Fire) {
            AnimateSlot(slot, "smoke", delay, "BoardAnimations");
            AudioController.Main.PlaySound("fire_out");
            // Putting out a fire changes how many fires are burning, so the looping fire sound is
            // rebalanced.
            SetFireLoopVolume();
        }
    }

    /// <summary>
    /// Runs a boss death as a timed sequence. With the values passed above (1, 2, 1) it plays the
    /// attack sound at once, the death sound 1 s later, and the zombie death sound with a shake and
    /// fade 2 s after that. It hides the animation after another 1 s. Objectives stay paused and
    /// the wait counter stays raised for the whole sequence, so the board does not resume under the
    /// dying boss.
    /// </summary>
    private IEnumerator PauseForBossDeath(BoardAnimation deathAnimation, float pauseDuration, float animationDuration, float fadeDuration) {
        // The first frame is skipped so the animation created by AnimateSlotClear in the same
        // frame is set up before the pause starts.
        yield return new WaitForEndOfFrame();

        ObjectiveController.Main.Paused = true;
        animationWaitCounter++;

        AudioController.Main.PlaySound("boss_attack");
        yield return new WaitForSeconds(pauseDuration);
        AudioController.Main.PlaySound("boss_death");
        yield return new WaitForSeconds(animationDuration);
        AudioController.Main.PlaySound("zombie_death");
        // The shake ping-pongs horizontally between -10 and +10 local units, with one leg every
        // PURGE_TWEEN_STAGGER seconds. It repeats until it is disabled at the end.
        var shake = TweenPosition.Begin(deathAnimation.animator.gameObject, PURGE_TWEEN_STAGGER, Vector3.right * 10.0f);
        shake.from = Vector3.left * 10.0f;
        shake.method = UITweener.Method.Linear;
        shake.style = UITweener.Style.PingPong;

        var fade = TweenSpriteAlpha.Begin(deathAnimation.animator.gameObject, fadeDuration, 0.0f);
        fade.method = UITweener.Method.EaseOut;
        fade.style = UITweener.Style.Once;

        yield return new WaitForSeconds(fadeDuration);

        deathAnimation.Hide();

        animationWaitCounter--;
        ObjectiveController.Main.Paused = false;

        // After the animation is hidden, one more frame passes before the looping shake and the
        // fade are disabled, so they do not keep running on the reused animator object.
        yield return new WaitForEndOfFrame();

        shake.enabled = false;
        fade.enabled = false;
    }

    /// <summary>
    /// Waits until ShouldWaitForAnimations returns false, then lets each hit vault turn random
    /// slots into its colour. The results are handed to VaultDisperseSlots as one batch.
    /// </summary>
    private IEnumerator DisperseAllVaults(BetterList<M3Slot> vaults, BetterList<M3Slot> ignoreSlots) {
        while(ShouldWaitForAnimations()) {
            yield return new WaitForEndOfFrame();
        }

        animationWaitCounter++;

        var vaultDisperseSlots = new Dictionary<M3Slot, BetterList<M3Slot>>();
        foreach (var vault in vaults) {
            // VaultHits indexes VaultDispersion, so each hit uses the next entry: the first hit
            // uses entry 0, the second entry 1. Once VaultHits reaches the array length, further
            // hits on that vault disperse nothing.
            if (vault.VaultHits < vault.VaultDispersion.Length) {
                var transformedSlots = TransformRandomSlots(vault.VaultDispersion[vault.VaultHits], vault.VaultColor, ignoreSlots);
                if (transformedSlots.size > 0) {
                    vaultDisperseSlots.Add(vault, transformedSlots);
                }
                // Slots claimed by one vault go into the caller's ignoreSlots list, so later
                // vaults in the same pass cannot pick them. The caller's list is changed by this.
                foreach (var slot in transformedSlots) {
                    ignoreSlots.Add(slot);
                }
                vault.VaultHits++;
            }
        }

        // The counter is lowered before the disperse animation is started;
        // PerformVaultDisperseAnimation raises it again for the animation itself.
        animationWaitCounter--;

        if (vaultDisperseSlots.Count > 0) {
            VaultDisperseSlots(vaultDisperseSlots);
        }
    }

    /// <summary>
    /// Drops each slot along its collapse path and then adds a small bounce: it rises by SLOT_SIZE
    /// times COLLAPSE_BOUNCE_FACTOR and falls back to the landing point. Each tween's delay is the
    /// previous tween's delay plus its duration, so the three play back to back.
    /// </summary>
    private void PerformCollapseAnimation(SlotAnimation collapseAnimation) {
        for (int x = 0, length = collapseAnimation.slots.Length; x < length; x++) {
            var slot = collapseAnimation.slots[x];

            var collapse = TweenPath.Begin(slot.gameObject, MIN_COLLAPSE_SPEED, MAX_COLLAPSE_SPEED, COLLAPSE_THRESHOLD, collapseAnimation.collapsePositions[x]);
            collapse.method = UITweener.Method.EaseIn;
            // Slots start 5 ms apart by list index. For example, the fifth slot (x = 4) begins
            // 0.02 s after the first.
            collapse.delay = 0.005f * x;
            collapse.style = UITweener.Style.Once;

            var bounce1 = slot.gameObject.AddComponent<TweenPath>();
            bounce1.Positions = new Vector3[2];
            // The last point of the collapse path is the landing point, so both bounce legs are
            // built relative to it.
            bounce1.Positions[0] = collapse.Positions[collapse.Positions.Length - 1];
            bounce1.Positions[1] = collapse.Positions[collapse.Positions.Length - 1] + (SLOT_SIZE * COLLAPSE_BOUNCE_FACTOR * Vector3.up);
            bounce1.Speed = COLLAPSE_BOUNCE_SPEED;
            bounce1.method = UITweener.Method.EaseOut;
            bounce1.delay = collapse.duration + collapse.delay;
            bounce1.style = UITweener.Style.Once;

            var bounce2 = slot.gameObject.AddComponent<TweenPath>();
            bounce2.Positions = new Vector3[2];
            bounce2.Positions[0] = collapse.Positions[collapse.Positions.Length - 1] + (SLOT_SIZE * COLLAPSE_BOUNCE_FACTOR * Vector3.up);
            bounce2.Positions[1] = collapse.Positions[collapse.Positions.Length - 1];
            bounce2.Speed = COLLAPSE_BOUNCE_SPEED;
            bounce2.method = UITweener.Method.EaseIn;
            bounce2.delay = bounce1.duration + bounce1.delay;
            bounce2.style = UITweener.Style.Once;

            // One counter increment per slot. OnCollapseFinish lowers it after all three tweens on
            // that slot have finished.
            animationWaitCounter++;
            StartCoroutine(OnCollapseFinish(collapse, bounce1, bounce2));

            // A slot marked to ignite becomes fire only when it lands, at the collapse tween's
            // delay plus its duration.
            if (collapseAnimation.igniteSlots.Contains(slot)) {
                StartCoroutine(IgniteSlot(slot, collapse.delay + collapse.duration));
            }
        }
    }

    /// <summary>
    /// Waits until the fall and both bounces have stopped, then releases this slot's hold on the
    /// wait counter.
    /// </summary>
    private IEnumerator OnCollapseFinish(TweenPath tween, TweenPath bounce1, TweenPath bounce2) {
        var slot = tween.GetComponent<M3Slot>();
        while (tween.enabled || bounce1.enabled || bounce2.enabled) {
            yield return new WaitForEndOfFrame();
        }


        // Each collapse adds two new TweenPath components to the slot, so they are destroyed here
        // to keep them from piling up on the object.
        Destroy(bounce1);
        Destroy(bounce2);

        animationWaitCounter--;
        // DropAudio is set by AssignDropAudio for one slot per fall group. It is reset after
        // landing so the next collapse starts unmarked.
        if (slot.DropAudio) {
            slot.DropAudio = false;
        }
    }

    /// <summary>
    /// Turns the slot into a fire conflict after the delay, which the collapse sets to the slot's
    /// landing time, and rebalances the fire loop sound.
    /// </summary>
    private IEnumerator IgniteSlot(M3Slot slot, float delay) {
        yield return new WaitForSeconds(delay);

        slot.Type = M3Slot.SlotType.Conflict;
        slot.ConflictType = M3Slot.ConflictSlotType.Fire;

        SetFireLoopVolume();
    }

    /// <summary>
    /// Fades every slot's sprite out, or in when invertRefresh is set, one after another. The slot
    /// at index x starts REFRESH_TWEEN_DELAY times x seconds after the first.
    /// </summary>
    private void PerformRefreshAnimation(SlotAnimation refreshAnimation) {
        for (int x = 0, length = refreshAnimation.slots.Length; x < length; x++) {
            var slot = refreshAnimation.slots[x];

            var refresh = TweenSpriteAlpha.Begin(slot.gameObject, REFRESH_TWEEN_DURATION, refreshAnimation.invertRefresh ? 1 : 0);
            refresh.delay = REFRESH_TWEEN_DELAY * x;
            refresh.style = UITweener.Style.Once;

            animationWaitCounter++;
            // The finish coroutine gets the slot's scheduled end time (delay plus duration), so it
            // does not poll for the whole stagger.
            StartCoroutine(OnRefreshFinish(REFRESH_TWEEN_DURATION + (REFRESH_TWEEN_DELAY * x), refresh));
        }
    }

    /// <summary>
    /// Sleeps until the tween should be done, then polls each frame in case the tween runs late,
    /// and only then releases the counter.
    /// </summary>
    private IEnumerator OnRefreshFinish(float duration, TweenSpriteAlpha tween) {
        yield return new WaitForSeconds(duration);

        while (tween.enabled) {
            yield return new WaitForEndOfFrame();
        }

        animationWaitCounter--;
    }

    /// <summary>
    /// Pulses each slot's alpha between its current value and 0.25 with no end. The wait counter is
    /// not touched, so the board does not wait for a pulse.
    /// </summary>
    private void PerformPulseAnimation(SlotAnimation pulseAnimation) {
        for (int x = 0, length = pulseAnimation.slots.Length; x < length; x++) {
            var slot = pulseAnimation.slots[x];

            var pulse = TweenSpriteAlpha.Begin(slot.gameObject, PULSE_DURATION, 0.25f);
            pulse.method = UITweener.Method.Linear;
            pulse.delay = 0.0f;
            pulse.style = UITweener.Style.PingPong;
        }
    }

    /// <summary>
    /// Sends shrapnel from the origin slot to every other slot in the list in random order, one
    /// after another, and bursts the origin itself at once.
    /// </summary>
    private void PerformPurgeAnimation(SlotAnimation purgeAnimation) {
        int staggerCount = 0;
        for (int x = 0, length = purgeAnimation.slots.Length; x < length; x++) {
            // Shuffles the caller's array in place by swapping each index with a random index
            // anywhere in the array.
            int random = UnityEngine.Random.Range(0, length);
            var temp = purgeAnimation.slots[x];
            purgeAnimation.slots[x] = purgeAnimation.slots[random];
            purgeAnimation.slots[random] = temp;
        }

        for (int x = 0, length = purgeAnimation.slots.Length; x < length; x++) {
            var targetSlot = purgeAnimation.slots[x];
            if (targetSlot == purgeAnimation.clearOriginSlot) {
                continue;
            }
            // The stagger only counts targets, not the skipped origin, so delays run 1, 2, 3 and
            // so on times PURGE_TWEEN_STAGGER.
            staggerCount++;

            var originSlot = purgeAnimation.clearOriginSlot;

            animationWaitCounter++;
            // Only every tenth target replays the clear sound. For example, 25 targets give sounds
            // at the 10th and 20th impacts, plus the one played right away below.
            StartCoroutine(PurgeTarget(targetSlot, originSlot, PURGE_TWEEN_STAGGER * staggerCount, staggerCount % 10 == 0));
        }

        AudioController.Main.PlaySound("match5_clear");
        // Special plus Super selects the Super branch of AnimateSlotClear, which uses the slot's
        // own colour. With overrideColoured false, the ammo, wound and cracked arguments here are
        // never read.
        AnimateSlotClear(purgeAnimation.clearOriginSlot, 0.0f, M3Slot.SlotType.Special, M3Slot.BasicSlotType.Ammo, M3Slot.SpecialSlotType.Super, M3Slot.ConflictSlotType.Wound, M3Slot.CrateConditionLevel.Cracked, false, false);
    }

    /// <summary>
    /// Waits its stagger, flies a shrapnel sprite from origin to target, then clears and
    /// deactivates the target and releases the counter.
    /// </summary>
    private IEnumerator PurgeTarget(M3Slot targetSlot, M3Slot originSlot, float stagger, bool withSound) {
        yield return new WaitForSeconds(stagger);
        var shrapnelAnimation = BoardAnimationController.Main.AddAnimation("shrapnel", originSlot.transform.localPosition, 0.0f, false, "BoardAnimations");
        var shrapnelTween = TweenPosition.Begin(shrapnelAnimation.gameObject, PURGE_TWEEN_DURATION, targetSlot.transform.localPosition);
        shrapnelTween.method = UITweener.Method.EaseIn;
        shrapnelTween.delay = 0.0f;
        shrapnelTween.style = UITweener.Style.Once;
        var delta = targetSlot.transform.localPosition - originSlot.transform.localPosition;
        float rotationAngle;
        // The sprite is rotated to face its flight direction, using -atan2(dx, dy) in degrees,
        // where 0 means straight up. A target directly above gives 0, and one down and to the
        // right (dx = 1, dy = -1) gives -135. When dy is effectively zero, the angle is set
        // directly: -90 for a target to the right, 90 otherwise.
        if (Mathf.Abs(delta.y) > float.Epsilon) {
            rotationAngle = -Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg;
        } else {
            rotationAngle = delta.x > 0.0f ? -90.0f : 90.0f;
        }
        shrapnelAnimation.transform.localRotation = Quaternion.Euler(0, 0, rotationAngle);
        // Sleeps the nominal flight time, then polls in case the tween ends a frame late before
        // removing the sprite.
        yield return new WaitForSeconds(PURGE_TWEEN_DURATION);

        while (shrapnelTween.enabled) {
            yield return new WaitForEndOfFrame();
        }

        shrapnelAnimation.EndAnimation();
        // A boss target takes the AnimateSlotClear(slot, delay) overload. Other slots get the
        // Super burst in their own colour.
        if (targetSlot.IsBoss) {
            AnimateSlotClear(targetSlot, 0.0f);
        } else {
            AnimateSlotClear(targetSlot, 0.0f, M3Slot.SlotType.Special, M3Slot.BasicSlotType.Ammo, M3Slot.SpecialSlotType.Super, M3Slot.ConflictSlotType.Wound, M3Slot.CrateConditionLevel.Cracked, false, false);
        }
        targetSlot.Deactivate(0.0f);

        if (withSound) {
            AudioController.Main.PlaySound("match5_clear");
        }

        animationWaitCounter--;
    }

    /// <summary>
    /// Fires one boss projectile from the origin slot at each other slot. The art and animation
    /// group depend on the origin's BossAttack. The counter is not raised, so the board does not
    /// wait for these flights.
    /// </summary>
    private void PerformBossTargetAnimation(SlotAnimation bossTargetAnimation) {
        for (int x = 0, length = bossTargetAnimation.slots.Length; x < length; x++) {
            var targetSlot = bossTargetAnimation.slots[x];
            if(targetSlot == bossTargetAnimation.clearOriginSlot) {
                continue;
            }

            var originSlot = bossTargetAnimation.clearOriginSlot;

            BoardAnimation missileAnimation = null;
            // Only these three attack types have a projectile animation.
            if(originSlot.BossAttack == M3Slot.BossAttackType.SpawnZombies) {
                missileAnimation = BoardAnimationController.Main.AddAnimation("rockmissile", originSlot.transform.localPosition, 0.0f, false, "BossAnimations");
            } else if(originSlot.BossAttack == M3Slot.BossAttackType.CastIce) {
                missileAnimation = BoardAnimationController.Main.AddAnimation("icemissile", originSlot.transform.localPosition, 0.0f, false, "MinibossAnimations");
            } else if (originSlot.BossAttack == M3Slot.BossAttackType.CastFire) {
                missileAnimation = BoardAnimationController.Main.AddAnimation("shrapnel", originSlot.transform.localPosition, 0.0f, false, "FirebossAnimations");
            }
            
            var missileTween = TweenPosition.Begin(missileAnimation.gameObject, BOSS_TARGET_TWEEN_DURATION, targetSlot.transform.localPosition);
            missileTween.method = UITweener.Method.EaseIn;
            missileTween.delay = 0.0f;
            missileTween.style = UITweener.Style.Once;
            var delta = targetSlot.transform.localPosition - originSlot.transform.localPosition;
            float rotationAngle;
            if (Mathf.Abs(delta.y) > float.Epsilon) {
                rotationAngle = -Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg;
            } else {
                rotationAngle = delta.x > 0.0f ? -90.0f : 90.0f;
            }
            missileAnimation.transform.localRotation = Quaternion.Euler(0, 0, rotationAngle);
            StartCoroutine(FinishBossTarget(missileAnimation, targetSlot, BOSS_TARGET_TWEEN_DURATION, missileTween));
        }
        AudioController.Main.PlaySound("boss_summon");

        // The summon sound plays once at launch and again when the projectiles are due to land.
        StartCoroutine(SecondaryBossTargetSound(BOSS_TARGET_TWEEN_DURATION));
    }

    /// <summary>
    /// Removes the projectile once its flight tween has stopped. The target slot is left unchanged
    /// here.
    /// </summary>
    private IEnumerator FinishBossTarget(BoardAnimation targetAnimation, M3Slot targetSlot, float duration, TweenPosition tween) {
        yield return new WaitForSeconds(duration);

        while (tween.enabled) {
            yield return new WaitForEndOfFrame();
        }

        targetAnimation.EndAnimation();
    }

    private IEnumerator SecondaryBossTargetSound(float delay) {
        yield return new WaitForSeconds(delay);
        AudioController.Main.PlaySound("boss_summon");
    }

    /// <summary>
    /// Bursts colour from each vault to the slots it claimed. All bursts share one counter
    /// increment, which FinishDisperse releases after a fixed 1 s. The longest burst takes 0.25 +
    /// 0.5 + 0.1 = 0.85 s, so the hold lasts past every burst.
    /// </summary>
    private void PerformVaultDisperseAnimation(SlotAnimation vaultDisperseAnimation) {
        animationWaitCounter++;

        foreach (var vault in vaultDisperseAnimation.vaultDisperseSlots.Keys) {
            vault.AnimateVaultDisperse();

            for (int x = 0, length = vaultDisperseAnimation.vaultDisperseSlots[vault].size; x < length; x++) {
                var targetSlot = vaultDisperseAnimation.vaultDisperseSlots[vault][x];

                BoardAnimation burstAnimation = null;
                // The burst sprite matches the vault colour. A colour without a case here leaves
                // no sprite.
                switch (vault.VaultColor) {
                    case M3Slot.BasicSlotType.Ammo:
                        burstAnimation = BoardAnimationController.Main.AddAnimation("ammo", vault.transform.localPosition, 0.0f, false, "BoardAnimations");
                        break;
                    case M3Slot.BasicSlotType.Armor:
                        burstAnimation = BoardAnimationController.Main.AddAnimation("armor", vault.transform.localPosition, 0.0f, false, "BoardAnimations");
                        break;
                    case M3Slot.BasicSlotType.Food:
                        burstAnimation = BoardAnimationController.Main.AddAnimation("food", vault.transform.localPosition, 0.0f, false, "BoardAnimations");
                        break;
                    case M3Slot.BasicSlotType.Gas:
                        burstAnimation = BoardAnimationController.Main.AddAnimation("gas", vault.transform.localPosition, 0.0f, false, "BoardAnimations");
                        break;
                    case M3Slot.BasicSlotType.Water:
                        burstAnimation = BoardAnimationController.Main.AddAnimation("water", vault.transform.localPosition, 0.0f, false, "BoardAnimations");
                        break;
                    case M3Slot.BasicSlotType.Wood:
                        burstAnimation = BoardAnimationController.Main.AddAnimation("wood", vault.transform.localPosition, 0.0f, false, "BoardAnimations");
                        break;
                }
                StartCoroutine(AnimateVaultDisperse(burstAnimation, targetSlot, vault.VaultColor));
            }
        }

        StartCoroutine(FinishDisperse());
    }

    /// <summary>
    /// Moves the burst in three steps: a quick push of 25 to 100 units toward the target over 0.25
    /// s, a slow 5-unit drift for a random 0.1 to 0.5 s, then a 0.1 s dart onto the target. After
    /// that it turns the target into a basic tile of the vault's colour.
    /// </summary>
    private IEnumerator AnimateVaultDisperse(BoardAnimation targetAnimation, M3Slot targetSlot, M3Slot.BasicSlotType targetType) {
        // The direction points from the vault to the target, so the first push already heads
        // toward the target and the last leg covers the rest of the way.
        var burstDirection = (targetSlot.transform.localPosition - targetAnimation.transform.localPosition).normalized;
        var burstMoveTween = TweenPosition.Begin(targetAnimation.gameObject, 0.25f, targetAnimation.transform.localPosition + (burstDirection * UnityEngine.Random.Range(25.0f, 100.0f)));
        burstMoveTween.method = UITweener.Method.EaseInOut;
        burstMoveTween.delay = 0.0f;
        burstMoveTween.style = UITweener.Style.Once;

        yield return new WaitForSeconds(0.25f);

        var pauseDuration = UnityEngine.Random.Range(0.1f, 0.5f);
        // The drift starts from wherever the burst tween has brought the sprite by now.
        var pauseMoveTween = TweenPosition.Begin(targetAnimation.gameObject, pauseDuration, targetAnimation.transform.localPosition + (burstDirection * 5.0f));
        pauseMoveTween.method = UITweener.Method.Linear;
        
        yield return new WaitForSeconds(pauseDuration);

        var moveTween = TweenPosition.Begin(targetAnimation.gameObject, 0.1f, targetSlot.transform.localPosition);
        moveTween.method = UITweener.Method.EaseIn;

        yield return new WaitForSeconds(0.1f);

        targetAnimation.EndAnimation();
        // The clear animation plays before the type change, so it reflects what the slot held
        // before it was recoloured.
        AnimateSlotClear(targetSlot, 0.0f);
        targetSlot.Type = M3Slot.SlotType.Basic;
        targetSlot.BasicType = targetType;
    }

    private IEnumerator FinishDisperse() {
        yield return new WaitForSeconds(1.0f);
        animationWaitCounter--;
    }

    /// <summary>
    /// Only the first slot is targeted, so the list needs at least one entry. The counter is not
    /// raised for this attack.
    /// </summary>
    private void PerformBodyguardAttackAnimation(SlotAnimation bodyguardAttackAnimation) {
        var targetSlot = bodyguardAttackAnimation.slots[0];
        StartCoroutine(FinishBodyguardAttackAnimation(targetSlot, bodyguardAttackAnimation.clearOriginSlot));
    }

    /// <summary>
    /// Flies a fire missile from origin to target and removes it on arrival. No slot state is
    /// changed here.
    /// </summary>
    private IEnumerator FinishBodyguardAttackAnimation(M3Slot targetSlot, M3Slot originSlot) {
        var missileAnimation = BoardAnimationController.Main.AddAnimation("firemissile", originSlot.transform.localPosition, 0.0f, false, "BoardAnimations");
        
        var missileTween = TweenPosition.Begin(missileAnimation.gameObject, BODYGUARD_ATTACK_TWEEN_DURATION, targetSlot.transform.localPosition);
        missileTween.method = UITweener.Method.EaseIn;
        missileTween.delay = 0.0f;
        missileTween.style = UITweener.Style.Once;
        var delta = targetSlot.transform.localPosition - originSlot.transform.localPosition;
        float rotationAngle;
        if (Mathf.Abs(delta.y) > float.Epsilon) {
            rotationAngle = -Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg;
        } else {
            rotationAngle = delta.x > 0.0f ? -90.0f : 90.0f;
        }
        missileAnimation.transform.localRotation = Quaternion.Euler(0, 0, rotationAngle);

        yield return new WaitForSeconds(BODYGUARD_ATTACK_TWEEN_DURATION);

        while (missileTween.enabled) {
            yield return new WaitForEndOfFrame();
        }

        missileAnimation.EndAnimation();
    }

    /// <summary>
    /// Pairs waterSlots and slots by index, so water slot x douses fire slot x, and slots needs at
    /// least as many entries as waterSlots. Each pair holds the counter on its own.
    /// </summary>
    private void PerformWaterDouseAnimation(SlotAnimation waterDouseAnimation) {
        for (var x = 0; x < waterDouseAnimation.waterSlots.size; x++) {
            animationWaitCounter++;
            StartCoroutine(FinishWaterDouseAnimation(waterDouseAnimation.waterSlots[x], waterDouseAnimation.slots[x]));
        }
    }

    /// <summary>
    /// After the water missile lands, the fire slot is cleared, deactivated and reported through
    /// the clear callback as a single-slot clear. Only then is the counter released.
    /// </summary>
    private IEnumerator FinishWaterDouseAnimation(M3Slot waterSlot, M3Slot fireSlot) {
        var waterAnimation = BoardAnimationController.Main.AddAnimation("watermissile", waterSlot.transform.localPosition, 0.0f, false, "BoardAnimations");
        var waterTween = TweenPosition.Begin(waterAnimation.gameObject, WATER_DOUSE_TWEEN_DURATION, fireSlot.transform.localPosition);
        waterTween.method = UITweener.Method.EaseIn;
        waterTween.delay = 0.0f;
        waterTween.style = UITweener.Style.Once;
        var delta = fireSlot.transform.localPosition - waterSlot.transform.localPosition;
        float rotationAngle;
        if (Mathf.Abs(delta.y) > float.Epsilon) {
            rotationAngle = -Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg;
        } else {
            rotationAngle = delta.x > 0.0f ? -90.0f : 90.0f;
        }
        waterAnimation.transform.localRotation = Quaternion.Euler(0, 0, rotationAngle);

        yield return new WaitForSeconds(WATER_DOUSE_TWEEN_DURATION);

        while (waterTween.enabled) {
            yield return new WaitForEndOfFrame();
        }

        waterAnimation.EndAnimation();
        AnimateSlotClear(fireSlot, 0.0f);
        fireSlot.Deactivate(0.0f);
        TriggerClearCallback(new M3Slot[] { fireSlot });
        animationWaitCounter--;
    }

    /// <summary>
    /// Marks one slot per group of equal fall distance to play a drop sound: the lowest slot in
    /// that group. The key is the summed squared segment length of each slot's path, cut to an
    /// integer, so paths within a unit of each other share a key. positions must be in the same
    /// order as slots.
    /// </summary>
    private void AssignDropAudio(BetterList<M3Slot> slots, BetterList<Vector3[]> positions) {
        var minBottoms = new Dictionary<int, M3Slot>();
        for (int x = 0, length = slots.size; x < length; x++) {
            var positionKey = (int)SumSqrMagnitude(positions[x]);
            if (!minBottoms.ContainsKey(positionKey)) {
                minBottoms.Add(positionKey, slots[x]);
            } else if (slots[x].transform.localPosition.y < minBottoms[positionKey].transform.localPosition.y) {
                minBottoms[positionKey] = slots[x];
            }
        }

        foreach (var slot in minBottoms.Values) {
            slot.DropAudio = true;
        }
    }

    /// <summary>
    /// Adds the squared length of each segment, not the square of the total. For example, a drop of
    /// 100 in one segment gives 10000, but two 50-unit segments give 2500 + 2500 = 5000. Fewer than
    /// two points give 0.
    /// </summary>
    private float SumSqrMagnitude(Vector3[] positions) {
        float result = 0.0f;
        for (int x = 1, length = positions.Length; x < length; x++) {
            result += (positions[x] - positions[x - 1]).sqrMagnitude;
        }
        return result;
    }

    /// <summary>
    /// Rebuilds the colour pool from a mask in which index x stands for the basic type with value
    /// x. For example, {true, false, true} adds types 0 and 2. Clearing first means entries from
    /// the old mask do not carry over.
    /// </summary>
    private void SetAvailibleTypes(bool[] mask) {
        availableSlotType.Clear();
        for (int x = 0; x < mask.Length; x++) {
            if (mask[x]) {
                availableSlotType.Add((M3Slot.BasicSlotType)x);
            }
        }
    }

    /// <summary>
    /// Rebuilds the pool from availableTileSet on demand.
    /// </summary>
    public void ForceSetAvailibleTypes() {
        SetAvailibleTypes(availableTileSet);
    }

    /// <summary>
    /// Picks one entry of the colour pool. All flags start false, so count equals the pool size and
    /// each entry has the same chance. Trace for size 4 and random 2: x = 0 gives 1, x = 1 gives 0,
    /// x = 2 gives -1, so entry 2 is returned.
    /// </summary>
    public M3Slot.BasicSlotType RandomAvailableType() {
        var isInUse = new bool[availableSlotType.size];
        int count = isInUse.Length;
        for (int x = 0; x < count; x++) {
            if (isInUse[x]) {
                count--;
            }
        }
        int random = UnityEngine.Random.Range(0, count);
        for (int x = 0; x < count; x++) {
            if (!isInUse[x]) {
                random--;
            }
            // When the pool has entries, this return is always reached inside the loop. The line
            // after the loop is used only when the loop runs zero times.
            if (random < 0) {
                return availableSlotType[x];
            }
        }
        return availableSlotType[0];
    }

    /// <summary>
    /// Counts the special Ingredient tiles currently on the board by scanning every slot.
    /// </summary>
    private int IngredientsOnBoard() {
        int ingredients = 0;
        foreach (var slot in slots) {
            if (slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.Ingredient) {
                ingredients++;
            }
        }
        return ingredients;
    }

    /// <summary>
    /// Counts the slots whose timeBonus flag is set.
    /// </summary>
    private int TimedBonusOnBoard() {
        int count = 0;
        foreach (var slot in slots) {
            if (slot.timeBonus) {
                count++;
            }
        }
        return count;
    }
}
