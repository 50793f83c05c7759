import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, signIn } from './helpers.mjs';

test('sign-in: a wrong password is refused, a seeded user reaches home, a reload keeps the session; every return to a hidden tab re-checks the session', async () => {
  const app = await start();
  const { page } = app;
  try {
    await page.goto(app.url);
    await page.locator('.signin-email').first().waitFor({ timeout: 60000 });

    await signIn(page, 'admin', 'not-the-password');
    await page.getByText('Invalid user name and / or password').waitFor({ timeout: 20000 });

    await signIn(page, 'admin', 'admin-password');
    await page.locator('.tss-sidebar').first().waitFor({ timeout: 30000 });
    await page.getByText('Favorites').first().waitFor({ timeout: 30000 });
    assert.equal(await page.locator('.signin-email').count(), 0);

    await page.reload();
    await page.getByText('Favorites').first().waitFor({ timeout: 60000 });
    assert.equal(await page.locator('.signin-email').count(), 0);

    // Hiding the tab and coming back asks the server whether the session still holds, the second time too.
    const setHidden = hidden => page.evaluate(h => {
      Object.defineProperty(document, 'hidden', { configurable: true, get: () => h });
      document.dispatchEvent(new Event('visibilitychange'));
    }, hidden);
    for (let i = 0; i < 2; i++) {
      await setHidden(true);
      const check = page.waitForRequest(r => r.url().endsWith('/api/login/check'), { timeout: 10000 });
      await setHidden(false);
      await check;
    }
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
