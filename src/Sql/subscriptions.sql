-- The subscriptions database of SubscriptionDB. SubscriptionDB reads user_info by column position:
-- 0 user_id, 5 status, 9 plan_code, 10 expires_at, 14 cancelled.
CREATE DATABASE IF NOT EXISTS subscriptions;
USE subscriptions;

CREATE TABLE IF NOT EXISTS user_info (
    user_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    email VARCHAR(255) NOT NULL UNIQUE,
    password VARCHAR(255) NOT NULL,
    first_name VARCHAR(100) NOT NULL DEFAULT '',
    last_name VARCHAR(100) NOT NULL DEFAULT '',
    status VARCHAR(20) NOT NULL DEFAULT 'active',
    country VARCHAR(100) NOT NULL DEFAULT '',
    created_at DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    payment_method VARCHAR(50) NOT NULL DEFAULT '',
    plan_code VARCHAR(20) NOT NULL DEFAULT '',
    expires_at DATETIME NOT NULL,
    amount DECIMAL(10,2) NOT NULL DEFAULT 0,
    currency CHAR(3) NOT NULL DEFAULT 'USD',
    transaction_id VARCHAR(100) NOT NULL DEFAULT '',
    cancelled INT NOT NULL DEFAULT 0
);
